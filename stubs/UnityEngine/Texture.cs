// Stand-in for UnityEngine.Texture (Unity's engine API): holds its size; no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }
}
