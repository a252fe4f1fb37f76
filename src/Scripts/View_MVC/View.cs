using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The base of the game's screens: UpdateView each frame, OnViewResolutionChanged when the screen's size changes, and the
// gamepad's confirm pressing the selected button. It declares no Start/OnDisable/OnDestroy/LateUpdate: the views have their own.
public class View : GameObjectExt
{
    private Vector2 _resolution;

    protected virtual void OnEnable()
    {
        _resolution = new Vector2(Screen.width, Screen.height);
    }

    public override void OnUpdate()
    {
        Vector2 resolution = new Vector2(Screen.width, Screen.height);
        if (resolution != _resolution)
        {
            _resolution = resolution;
            OnViewResolutionChanged(resolution);
        }
        UpdateView();
    }

    protected virtual void OnViewResolutionChanged(Vector2 resolution)
    {
    }

    protected virtual void UpdateView()
    {
    }

    protected void PressCurrentButton()
    {
        PressAnyCurrentButton();
    }

    // Clicks the button selected in the EventSystem; false when none is (or it is hidden or not interactable).
    protected bool PressAnyCurrentButton()
    {
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        Button button = selected != null && selected.activeInHierarchy ? selected.GetComponent<Button>() : null;
        if (button == null || !button.interactable)
        {
            return false;
        }
        button.onClick.Invoke();
        return true;
    }

    public static void DeselectAllButtons()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
