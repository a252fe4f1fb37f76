// Stand-in for Dynamic Shadow Projector's DrawTargetObject (NYAHOON GAMES plugin): holds its target and shadow renderer; draws nothing.
using UnityEngine;

namespace DynamicShadowProjector
{
    public class DrawTargetObject : MonoBehaviour
    {
        public Transform target { get; set; }
        // The project's addition to the plugin: the renderer of this target's shadow texture.
        public ShadowTextureRenderer ShadowRenderer;
    }
}
