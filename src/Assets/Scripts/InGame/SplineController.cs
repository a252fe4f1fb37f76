/*
 * StartFollow runs the Follow coroutine. Each frame, Follow maps elapsed unscaled time onto the
 * chain of nodes, places the target on the Catmull-Rom segment between the two nodes around that
 * point, and slerps its rotation between them. At the end it snaps the target to the last node and
 * calls onComplete. It needs at least two nodes, a TargetTransform and a positive Duration.
 */
using System;
using System.Collections;
using UnityEngine;

// Moves a target along a Catmull-Rom spline through the nodes (position, and rotation from node to node) in real time,
// so it runs while time is frozen.
public class SplineController : MonoBehaviour
{
    public Transform[] Nodes;
    public float Duration = 3f;
    public bool AllowFinalNodeLookAt;
    public Transform TargetTransform;

    public Transform GetFinalNode()
    {
        return Nodes.Length > 0 ? Nodes[Nodes.Length - 1] : null;
    }

    public void StartFollow(Action onComplete)
    {
        StartCoroutine(Follow(onComplete));
    }

    IEnumerator Follow(Action onComplete)
    {
        for (float t = 0f; t < Duration; t += Time.unscaledDeltaTime)
        {
            // u runs from 0 to Nodes.Length - 1. For example, with 5 nodes and Duration 3, t = 1.5
            // gives u = 2, so the target is at the start of segment 2 (s = 0).
            float u = t / Duration * (Nodes.Length - 1);
            // The clamp keeps Nodes[i + 1] inside the array when u reaches the last node.
            int i = Mathf.Min((int)u, Nodes.Length - 2);
            float s = u - i;
            // On the first and last segments the end node stands in for the missing outer control
            // point.
            Vector3 p0 = Nodes[Mathf.Max(i - 1, 0)].position, p1 = Nodes[i].position;
            Vector3 p2 = Nodes[i + 1].position, p3 = Nodes[Mathf.Min(i + 2, Nodes.Length - 1)].position;
            TargetTransform.position = 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s)
                + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
            TargetTransform.rotation = Quaternion.Slerp(Nodes[i].rotation, Nodes[i + 1].rotation, s);
            yield return null;
        }
        // The loop stops before t reaches Duration, so this final snap places the target exactly
        // on the last node.
        TargetTransform.position = GetFinalNode().position;
        TargetTransform.rotation = GetFinalNode().rotation;
        onComplete();
    }
}
