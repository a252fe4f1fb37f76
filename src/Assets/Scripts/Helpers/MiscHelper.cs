/*
 * Turns a layer name into a mask with only that layer's bit set.
 */
using UnityEngine;

public static class MiscHelper
{
    public static int GetLayerMask(string layerName)
    {
        return 1 << LayerMask.NameToLayer(layerName);
    }
}
