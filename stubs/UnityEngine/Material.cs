// Stand-in for UnityEngine.Material (Unity's engine API): holds named colour properties; no shader.
using System;

namespace UnityEngine
{
    public class Material : Object
    {
        // Arrays, so that Instantiate gives the copy its own properties.
        private string[] _colorNames = new string[0];
        private Color[] _colors = new Color[0];

        public Color GetColor(string name)
        {
            int i = Array.IndexOf(_colorNames, name);
            return i < 0 ? Color.black : _colors[i];
        }

        public void SetColor(string name, Color value)
        {
            int i = Array.IndexOf(_colorNames, name);
            if (i < 0)
            {
                i = _colorNames.Length;
                Array.Resize(ref _colorNames, i + 1);
                Array.Resize(ref _colors, i + 1);
                _colorNames[i] = name;
            }
            _colors[i] = value;
        }
    }
}
