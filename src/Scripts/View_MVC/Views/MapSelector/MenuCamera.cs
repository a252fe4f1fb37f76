using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

// The map's camera: it eases towards the map item selected (a course, or a hole on a course's map; the dots pick one), and
// a tap on the map (or the gamepad's confirm) opens the selected course's panel, zooming in (FocusLerp) until the view gives
// control back. Its blur comes up behind the view's multiplayer screen (the view waits for blurSize to reach 2, or 0).
public class MenuCamera : MonoBehaviour
{
    public static MenuCamera Instance;

    public Camera Camera;
    public Vector3 Offset = new Vector3(0f, 20f, -20f); // from the item looked at
    public float MoveSpeed = 4f;
    public float FocusSpeed = 2f;
    public float BlurSpeed = 8f;

    public SceneSelection CurrentSelector { get; private set; }
    public float FocusLerp { get; private set; }

    private readonly List<SceneSelection> _items = new List<SceneSelection>();
    private bool _focused;
    private BlurOptimized _blur;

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
            // && binds before ||, so a hole shows if it exists and is either visible when hidden
            // or a secret already found; a course shows unless hidden.
            if (s != null && (s.Hole != null ? s.Hole.Exists && (s.Hole.IsVisibleWhenHidden || s.Hole.IsSecret && s.Hole.SecretFound)
                : s.Course != null && !s.Course.IsHidden()))
            {
                _items.Add(s);
            }
        }
        _blur = GetComponent<BlurOptimized>();
        // Needs at least one item, or the index throws.
        SelectItem(0);
        transform.position = CurrentSelector.transform.position + Offset;
    }

    void Update()
    {
        MapSelectorView view = GameUI.Instance.MapSelectorUI;
        // At BlurSpeed 8, the blur takes 0.25 s to go from 0 to 2.
        _blur.blurSize = Mathf.MoveTowards(_blur.blurSize, view.MPScreen.activeSelf ? 2f : 0f, Time.unscaledDeltaTime * BlurSpeed);
        FocusLerp = Mathf.MoveTowards(FocusLerp, _focused ? 1f : 0f, Time.unscaledDeltaTime * FocusSpeed);
        // Full focus halves the offset: (0, 20, -20) becomes (0, 10, -10).
        Vector3 target = CurrentSelector.transform.position + Offset * (1f - 0.5f * FocusLerp);
        // Unscaled time keeps the camera moving when timeScale is 0; the clamp stops a long frame
        // from overshooting the target.
        transform.position = Vector3.Lerp(transform.position, target, Mathf.Clamp01(Time.unscaledDeltaTime * MoveSpeed));
    }

    // After the view's Update, so that a confirm it gave to the selected button does not open the panel too.
    void LateUpdate()
    {
        MapSelectorView view = GameUI.Instance.MapSelectorUI;
        // A confirm counts only while no UI element is selected.
        bool confirm = InputHelper.PressedConfirmButton() && EventSystem.current.currentSelectedGameObject == null;
        if ((Input.GetMouseButtonDown(0) || confirm) && !_focused && CurrentSelector.Hole == null && view.CanShowMapUI() && view.CanClickOnTerrain())
        {
            view.OnShowMapUI(CurrentSelector, this);
            _focused = view.CourseCanvasGroup.gameObject.activeSelf; // not when the course is locked
        }
    }

    public void RestoreControl()
    {
        _focused = false;
    }

    public void SelectItem(int index)
    {
        CurrentSelector = _items[index];
    }
}
