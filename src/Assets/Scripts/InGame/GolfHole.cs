using UnityEngine;

// On the cup's trigger collider.
public class GolfHole : MonoBehaviour
{
    public HoleData SecretHole; // null for the main hole
    public bool UnlocksAllHolesCheat;
}
