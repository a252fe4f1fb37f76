// Stand-in for UnityEngine.UI's Selectable and Button (Unity's UI): selection through the EventSystem, navigation, onClick listeners.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
        public Image image;

        public void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public Selectable FindSelectableOnLeft()
        {
            // Every mode but Explicit searches here, including None and Vertical, unlike Unity,
            // which returns null for left and right unless the mode includes Horizontal, and for
            // up and down unless it includes Vertical.
            return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : FindSelectable(Vector3.left);
        }

        public Selectable FindSelectableOnRight()
        {
            return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : FindSelectable(Vector3.right);
        }

        public Selectable FindSelectableOnUp()
        {
            return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : FindSelectable(Vector3.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : FindSelectable(Vector3.down);
        }

        // Automatic navigation as Unity scores it: the active selectable most in that direction and nearest.
        public Selectable FindSelectable(Vector3 dir)
        {
            // This stub scores from transform centres along the world axis it is given, and it
            // ignores the other selectables' navigation modes, unlike Unity, which turns the
            // direction by the selectable's rotation, measures from the edges of the rects and
            // skips selectables whose mode is None.
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable other in FindObjectsOfType<Selectable>())
            {
                if (other == this || !other.interactable || !other.isActiveAndEnabled)
                {
                    continue;
                }
                Vector3 diff = other.transform.position - transform.position;
                float dot = Vector3.Dot(dir, diff);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / diff.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class ContentSizeFitter : Behaviour
    {
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
    }

    public class ScrollRect : Behaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public MovementType movementType = MovementType.Elastic;
        public Vector2 velocity;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<System.Action> _listeners = new List<System.Action>();

        public void AddListener(System.Action call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke()
        {
            foreach (System.Action call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}
