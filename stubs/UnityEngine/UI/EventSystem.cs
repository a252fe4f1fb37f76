// Stand-in for UnityEngine.EventSystems.EventSystem with its StandaloneInputModule (Unity's UI): which object is selected; a push
// of the "Horizontal" or "Vertical" axis moves the selection along the selected Selectable's navigation to an active one.
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private GameObject _selected;
        private Vector2 _lastMove;

        public static EventSystem current
        {
            get { return FindObjectOfType<EventSystem>(); }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _selected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            _selected = selected;
        }

        void Update()
        {
            Vector2 move = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            Selectable from = _selected != null ? _selected.GetComponent<Selectable>() : null;
            if (from != null && move != Vector2.zero && _lastMove == Vector2.zero)
            {
                Selectable to = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0f ? from.FindSelectableOnRight() : from.FindSelectableOnLeft())
                    : (move.y > 0f ? from.FindSelectableOnUp() : from.FindSelectableOnDown());
                if (to != null && to.isActiveAndEnabled)
                {
                    _selected = to.gameObject;
                }
            }
            _lastMove = move;
        }
    }
}
