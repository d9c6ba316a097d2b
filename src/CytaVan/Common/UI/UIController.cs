using UnityEngine;

namespace CytaVan.Common.UI
{
    /// <summary>
    /// Base of the screen controllers. The controller sits on the same object as its view T and
    /// finds it there on first use, so View works even before this controller has woken up. The
    /// private Unity messages forward to virtual hooks, so subclasses override the hooks.
    /// </summary>
    public class UIController<T> : MonoBehaviour where T : UIView
    {
        private T _view;

        public T View
        {
            get
            {
                if (_view == null)
                {
                    _view = GetComponent<T>();
                }
                return _view;
            }
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void _OnEnable()
        {
        }

        protected virtual void _OnDisable()
        {
        }

        private void Awake()
        {
            OnCreate();
        }

        private void Start()
        {
            OnStart();
        }

        private void OnEnable()
        {
            _OnEnable();
        }

        private void OnDisable()
        {
            _OnDisable();
        }
    }
}
