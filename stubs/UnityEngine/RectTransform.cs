// Stand-in for UnityEngine.RectTransform (Unity's engine API): a UI transform; the anchored position is its local position in the parent's rect.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
