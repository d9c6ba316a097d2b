// Stand-in for Unity UI Extensions' scroll snapping (UnityEngine.UI.Extensions): ScrollSnap pages
// the scroll view on its object, HorizontalScrollSnap keeps its pages (its children) and the
// current one, UI_InfiniteScroll is a marker. Nothing is animated: a page change is immediate.
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public int itemsVisibleAtOnce = 1;
        private int _page;

        /// <summary>Scrolls the view on this object so that the page's item comes first.</summary>
        public void ChangePage(int page)
        {
            var scroll = GetComponent<ScrollRect>();
            if (scroll == null) return;
            int last = Mathf.Max(0, scroll.content.childCount - itemsVisibleAtOnce);
            _page = Mathf.Clamp(page, 0, last);
            float position = last == 0 ? 0f : (float)_page / last;
            if (scroll.horizontal) scroll.horizontalNormalizedPosition = position;
            else scroll.verticalNormalizedPosition = 1f - position;
        }
    }

    public class HorizontalScrollSnap : MonoBehaviour
    {
        private readonly List<GameObject> _pages = new List<GameObject>();

        public bool Initialized { get; private set; }
        public int CurrentPage { get; private set; }
        public int NumPages { get { Prune(); return _pages.Count; } }

        public GameObject CurrentItem
        {
            get { Prune(); return CurrentPage < _pages.Count ? _pages[CurrentPage] : null; }
        }

        private void Awake()
        {
            foreach (Transform child in transform) if (!_pages.Contains(child.gameObject)) _pages.Add(child.gameObject);
            Initialized = true;
        }

        public void AddChild(GameObject page)
        {
            if (page == null) return;
            page.transform.SetParent(transform, false);
            _pages.Add(page);
        }

        public void RemoveChild(GameObject page)
        {
            if (page == null || !_pages.Remove(page)) return;
            page.transform.SetParent(null, false);
            page.SetActive(false);
            GoToScreen(CurrentPage);
        }

        public void NextScreen() { GoToScreen(CurrentPage + 1); }

        public void GoToScreen(int page)
        {
            Prune();
            CurrentPage = Mathf.Clamp(page, 0, Mathf.Max(0, _pages.Count - 1));
        }

        private void Prune() { _pages.RemoveAll(p => p == null); }
    }

    public class UI_InfiniteScroll : MonoBehaviour { }
}
