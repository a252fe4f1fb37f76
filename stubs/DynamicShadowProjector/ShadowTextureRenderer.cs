// Stand-in for Dynamic Shadow Projector's ShadowTextureRenderer (NYAHOON GAMES plugin): renders nothing.
using UnityEngine;

namespace DynamicShadowProjector
{
    public class ShadowTextureRenderer : MonoBehaviour
    {
    }
}
