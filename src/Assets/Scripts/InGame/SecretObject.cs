using UnityEngine;

// A hunt's collectible on a hole: the ball passing through it picks it up while its hunt is the active one.
public class SecretObject : MonoBehaviour
{
    public enum EType
    {
        Halloween2017,
        Winter2017
    }

    public EType Type;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<GolfBall>() == null)
        {
            return;
        }
        foreach (SecretObjectController hunt in FindObjectsOfType<SecretObjectController>())
        {
            if (hunt.SecretType == Type && hunt.IsActive)
            {
                hunt.Found(this);
                gameObject.SetActive(false);
            }
        }
    }
}
