// Stand-in for UnityEngine.MeshRenderer (Unity's engine API): the renderer a scene gives a mesh object.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
