using UnityEngine;
using UnityEngine.UI;

// A hole's label over its terrain on a course's hole map: its par and stars.
public class HoleUI3D : MonoBehaviour
{
    public Text ParText;
    public Text StarsText;

    public Vector3 Pos { get; private set; }

    public RectTransform RectTransform
    {
        get { return (RectTransform)transform; }
    }

    public void InitHole(SceneSelection selector)
    {
        Pos = selector.transform.position;
        ParText.text = string.Format(Localization.Get("LOC_Game_Par"), selector.Hole.Par);
        StarsText.text = string.Format("{0}/3", selector.Hole.GetNumStars());
    }
}
