/*
 * Labels one course on the map from its SceneSelection. InitCourse records the selector, its
 * position and the name text's starting font size, then fills the texts and refreshes them on each
 * language change until the label is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

// A course's label over its terrain on the map: the name, and its free-play stars or the stars it still needs.
public class CourseUI3D : MonoBehaviour
{
    public Text NameText;
    public Text LocationText;
    public Image bg;
    public float FocusedFontScale = 1.5f;

    public SceneSelection Selector { get; private set; }
    public Vector3 Pos { get; private set; }
    public int CachedFontSize { get; private set; }

    public RectTransform RectTransform
    {
        get { return (RectTransform)transform; }
    }

    public void InitCourse(SceneSelection selector)
    {
        Selector = selector;
        Pos = selector.transform.position;
        CachedFontSize = NameText.fontSize;
        Localize();
        // Removed again in OnDestroy. Without that, the static event would keep calling Localize
        // on a destroyed label.
        GameData.OnLanguageChanged += Localize;
    }

    void OnDestroy()
    {
        GameData.OnLanguageChanged -= Localize;
    }

    void Localize()
    {
        NameText.text = Localization.Get(Selector.Course.Name);
        RefreshLockedStatus();
    }

    public void RefreshLockedStatus()
    {
        GameData data = GameScene.Instance.GameData;
        CourseData course = Selector.Course;
        // Example: with StarsRequired 12 and 9 stars in all, the localized needs-stars text is
        // shown with 12 filled in. With 12 or more stars, or the cheat, the label shows this
        // course's free-play stars as earned/possible.
        LocationText.text = data.GetNumStars() < course.StarsRequired && !data.HasUnlockedAllByCheat
            ? string.Format(Localization.Get("LOC_CourseNeedsStars"), course.StarsRequired)
            : string.Format("{0}/{1}", course.GetNumFreePlayStars(), course.GetPossibleFreePlayStars());
    }
}
