using System.Collections.Generic;
using CytaVan.Common.Utils.Singleton;

namespace CytaVan.Common.UI
{
    /// <summary>
    /// Knows every popup by its type and which popups are on screen, the last shown on top. A
    /// popup registers itself on Awake (or through PopupsRegistrator while still hidden), and
    /// reports when it is shown and closed.
    /// </summary>
    public class PopupManager : DontDestroyMonoSingleton<PopupManager>
    {
        private readonly List<PopupView> _registered = new List<PopupView>();
        private readonly List<PopupView> _shown = new List<PopupView>();

        public void RegisterPopup(PopupView popup)
        {
            if (popup != null && !_registered.Contains(popup))
            {
                _registered.Add(popup);
            }
        }

        public void UnRegisterPopup(PopupView popup)
        {
            _registered.Remove(popup);
            _shown.Remove(popup);
        }

        /// <summary>
        /// The registered popup of type T (or derived from it); null when none is registered or
        /// it was destroyed with its scene.
        /// </summary>
        public T GetRegisteredPopup<T>() where T : PopupView
        {
            _registered.RemoveAll(p => p == null);
            foreach (var popup in _registered)
            {
                if (popup.GetType() == typeof(T))
                {
                    return (T)popup;
                }
            }
            foreach (var popup in _registered)
            {
                var match = popup as T;
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        public void OnShowPopup(PopupView popup)
        {
            _shown.Remove(popup);
            _shown.Add(popup);
        }

        public void OnClosePopup(PopupView popup)
        {
            _shown.Remove(popup);
        }

        /// <summary>
        /// The popup on top of the others, or null when none is on screen.
        /// </summary>
        public PopupView GetUpper()
        {
            _shown.RemoveAll(p => p == null || !p.gameObject.activeInHierarchy);
            return _shown.Count > 0 ? _shown[_shown.Count - 1] : null;
        }

        public bool IsShowing
        {
            get { return GetUpper() != null; }
        }

        /// <summary>
        /// Closes the top popup. A popup whose Close keeps it open (an animation still running)
        /// stops counting as shown, so "while (IsShowing) CloseCurrentPopup();" always ends.
        /// </summary>
        public void CloseCurrentPopup()
        {
            var popup = GetUpper();
            if (popup == null)
            {
                return;
            }
            popup.Close();
            _shown.Remove(popup);
        }
    }
}
