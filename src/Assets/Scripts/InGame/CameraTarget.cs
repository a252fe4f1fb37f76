using UnityEngine;

// Marks where the hole's intro camera looks first; it may carry the intro's SplineController.
public class CameraTarget : MonoBehaviour
{
}
