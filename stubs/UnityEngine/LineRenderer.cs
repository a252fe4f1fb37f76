// Stand-in for UnityEngine.LineRenderer and Projector (Unity's engine API): they keep their points and settings; nothing is drawn.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        /// <summary>
        /// An index outside positionCount throws here, where Unity logs an out-of-bounds error
        /// instead.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float orthographicSize = 10f;
    }
}
