// Stand-in for UnityEngine.StaticBatchingUtility (Unity's engine API).
namespace UnityEngine
{
    public static class StaticBatchingUtility
    {
        // Static batching is a rendering optimisation: with nothing drawn there is nothing to do.
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }
}
