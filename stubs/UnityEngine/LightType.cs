// Stand-in for UnityEngine.LightType (Unity's engine API).
namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area
    }
}
