// Stand-in for UnityEngine.RenderSettings (Unity's engine API): holds the scene's fog colour (Unity's default grey until the scene sets it).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color fogColor = Color.gray;
    }
}
