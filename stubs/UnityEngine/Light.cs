// Stand-in for UnityEngine.Light (Unity's engine API): holds its type; lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
    }
}
