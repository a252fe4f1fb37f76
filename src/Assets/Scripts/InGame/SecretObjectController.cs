using System;
using UnityEngine;

// One seasonal hunt (pumpkins, gifts): its icon, how many there are to find and how many have been found (kept in
// PlayerPrefs). One hunt is active at a time.
public class SecretObjectController : MonoBehaviour
{
    public static Action<SecretObjectController, int> OnSecretObjectFound;

    public SecretObject.EType SecretType;
    public Sprite InGameIcon;
    public int NumNeededToFind;

    public static SecretObject.EType ActiveSecretHunt
    {
        get { return (SecretObject.EType)PlayerPrefs.GetInt("ActiveSecretHunt"); }
        set
        {
            PlayerPrefs.SetInt("ActiveSecretHunt", (int)value);
            PlayerPrefs.Save();
        }
    }

    public bool IsActive
    {
        get { return SecretType == ActiveSecretHunt; }
    }

    public int GetNumFound()
    {
        return PlayerPrefs.GetInt("SecretsFound_" + SecretType);
    }

    // A collectible of this hunt picked up: counted once, and announced with the new total.
    public void Found(SecretObject secret)
    {
        string key = "SecretFound_" + secret.name;
        if (PlayerPrefs.GetInt(key) == 1)
        {
            return;
        }
        PlayerPrefs.SetInt(key, 1);
        int total = GetNumFound() + 1;
        PlayerPrefs.SetInt("SecretsFound_" + SecretType, total);
        PlayerPrefs.Save();
        if (OnSecretObjectFound != null)
        {
            OnSecretObjectFound(this, total);
        }
    }
}
