// Stand-in for UnityEngine.LayerMask (Unity's engine API): layer names as the project settings hold them.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];
        public int value;

        static LayerMask()
        {
            _names[0] = "Default";
            _names[1] = "TransparentFX";
            _names[2] = "Ignore Raycast";
            _names[4] = "Water";
            _names[5] = "UI";
        }

        /// <summary>
        /// Unity has no such call, because its layer names come from the project settings. Here
        /// this is how those settings get filled in.
        /// </summary>
        internal static void SetName(int layer, string name)
        {
            _names[layer] = name;
        }

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(_names, layerName);
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }
}
