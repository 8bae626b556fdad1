// Stand-in for UI Extensions' ScrollSnapBase / HorizontalScrollSnap: a row of pages that snaps at once to the selected
// page (no drag or easing here); page changes are announced through OnSelectionPageChangedEvent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public abstract class ScrollSnapBase : MonoBehaviour
    {
        [Serializable] public class SelectionPageChangedEvent : UnityEvent<int> { }

        /// <summary>The page shown at start.</summary>
        public int StartingScreen;
        /// <summary>The object whose children are the pages (set by data; this object when none).</summary>
        public Transform Content;
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        [SerializeField] int _currentPage;
        List<GameObject> _pages;

        Transform Container => Content != null ? Content : transform;

        List<GameObject> Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = new List<GameObject>();
                    foreach (Transform child in Container) _pages.Add(child.gameObject);
                }
                _pages.RemoveAll(p => p == null);
                return _pages;
            }
        }

        public GameObject[] ChildObjects => Pages.ToArray();
        public int CurrentPage => _currentPage;
        /// <summary>The scroll position in pages (0 = first page); it equals CurrentPage, as the snap is instant.</summary>
        public float ScrollPosition => _currentPage;

        void Start()
        {
            if (Pages.Count > 0) GoToScreen(StartingScreen);
        }

        public void AddChild(GameObject page)
        {
            page.transform.SetParent(Container, false);
            if (!Pages.Contains(page)) Pages.Add(page);
        }

        /// <summary>Selects a page (clamped to the pages there are) and announces it.</summary>
        public void GoToScreen(int screenIndex)
        {
            if (Pages.Count == 0) return;
            _currentPage = Mathf.Clamp(screenIndex, 0, Pages.Count - 1);
            OnSelectionPageChangedEvent.Invoke(_currentPage);
        }

        public void ChangePage(int page) => GoToScreen(page);

        public void NextScreen() { if (_currentPage < Pages.Count - 1) GoToScreen(_currentPage + 1); }

        public void PreviousScreen() { if (_currentPage > 0) GoToScreen(_currentPage - 1); }
    }

    public class HorizontalScrollSnap : ScrollSnapBase { }
}
