// Stand-in for UnityEngine.Behaviour (Unity's engine API): a component that can be enabled and disabled.
using System;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                    if (_gameObject != null && _gameObject.activeInHierarchy)
                    {
                        if (value)
                        {
                            Engine.Activate(this);
                        }
                        else
                        {
                            Engine.Deactivate(this);
                        }
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; }
        }
    }
}
