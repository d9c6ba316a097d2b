/*
 * Unity component base that forwards Start, OnDestroy and ApplyModel to virtual hooks, so
 * subclasses override OnStart, OnReleaseResource and OnApplyModel instead of Unity messages.
 */
using UnityEngine;


namespace CytaVan.Common.UI
{
    public class UIView : MonoBehaviour
    {
        protected virtual void OnStart()
        {
        }

        private void Start()
        {
            OnStart();
        }

        protected virtual void OnReleaseResource()
        {
        }

        private void OnDestroy()
        {
            OnReleaseResource();
        }

        protected virtual void OnApplyModel(object model)
        {
        }

        public void ApplyModel(object model)
        {
            OnApplyModel(model);
        }
    }
}
