// Stand-in for UnityEngine.Screen (Unity's engine API): the size and dpi the host sets.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }
}
