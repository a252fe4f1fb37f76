// Stand-in for UnityEngine.EventSystems.EventSystem (Unity's UI): which object is selected.
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        private GameObject _selected;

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
    }
}
