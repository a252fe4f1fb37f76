// Stand-in for UnityEngine.Renderer (Unity's engine API): holds its material and enabled state; draws nothing.
namespace UnityEngine
{
    // Unity's Renderer has its own enabled flag; deriving from Behaviour gives the same.
    public class Renderer : Behaviour
    {
        public Material sharedMaterial { get; set; }
    }
}
