// Stand-in for UnityEngine.UI's graphics (Text, Image, RawImage) and UnityEngine's Canvas and CanvasGroup: components that hold their values, so a test reads what the screen would show.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment;
        public int fontSize = 14;
        public int resizeTextMaxSize = 40;

        // A plain estimate of the laid-out height: one line of fontSize per text line.
        public float preferredHeight
        {
            get { return (text ?? "").Split('\n').Length * fontSize * 1.15f; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
    }
}

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    // A blank placeholder for the game's art.
    public class Sprite : Object
    {
    }

    // The root of a UI; its RectTransform is the screen's size in canvas units.
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}
