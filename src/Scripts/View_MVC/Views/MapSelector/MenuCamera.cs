using System.Collections.Generic;
using UnityEngine;

// The map's camera: it eases towards the map item selected (a course, or a hole on a course's map; the dots pick one), and
// a tap on the map opens the selected course's panel, zooming in (FocusLerp) until the view gives control back.
public class MenuCamera : MonoBehaviour
{
    public static MenuCamera Instance;

    public Camera Camera;
    public Vector3 Offset = new Vector3(0f, 20f, -20f); // from the item looked at
    public float MoveSpeed = 4f;
    public float FocusSpeed = 2f;

    public SceneSelection CurrentSelector { get; private set; }
    public float FocusLerp { get; private set; }

    private readonly List<SceneSelection> _items = new List<SceneSelection>();
    private bool _focused;

    void Awake()
    {
        Instance = this;
    }

    // The items the view labels, in the order of its dots.
    void Start()
    {
        foreach (Terrain terrain in FindObjectsOfType<Terrain>())
        {
            SceneSelection s = terrain.GetComponent<SceneSelection>();
            if (s != null && (s.Hole != null ? s.Hole.Exists && (s.Hole.IsVisibleWhenHidden || s.Hole.IsSecret && s.Hole.SecretFound)
                : s.Course != null && !s.Course.IsHidden()))
            {
                _items.Add(s);
            }
        }
        SelectRestDataItem(0);
        transform.position = CurrentSelector.transform.position + Offset;
    }

    void Update()
    {
        MapSelectorView view = GameUI.Instance.MapSelectorUI;
        if (Input.GetMouseButtonDown(0) && !_focused && CurrentSelector.Hole == null && view.CanShowMapUI() && view.CanClickOnTerrain())
        {
            view.OnShowMapUI(CurrentSelector, this);
            _focused = view.CourseCanvasGroup.gameObject.activeSelf; // not when the course is locked
        }
        FocusLerp = Mathf.MoveTowards(FocusLerp, _focused ? 1f : 0f, Time.unscaledDeltaTime * FocusSpeed);
        Vector3 target = CurrentSelector.transform.position + Offset * (1f - 0.5f * FocusLerp);
        transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(Time.unscaledDeltaTime * MoveSpeed));
    }

    public void RestoreControl()
    {
        _focused = false;
    }

    public void SelectRestDataItem(int index)
    {
        CurrentSelector = _items[index];
    }
}
