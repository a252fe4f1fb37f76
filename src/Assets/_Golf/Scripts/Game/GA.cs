using UnityEngine;

// The game's analytics wrapper: each event goes to the log.
public static class GA
{
    public static void ClippedTree()
    {
        Debug.Log("GA ClippedTree");
    }
}
