// Stand-in for Unity's legacy Standard Assets image effects (UnityStandardAssets.ImageEffects): they hold their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
    }

    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize = 3f;
    }
}
