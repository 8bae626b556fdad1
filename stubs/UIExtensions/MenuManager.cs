// Stand-in for the UI Extensions menu system's MenuManager: one per scene, it opens menus from their prefabs as a
// stack (top = last opened), keeps the canvases in order and sends the back key to the top menu.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI.Extensions
{
    public class MenuManager : MonoBehaviour
    {
        /// <summary>The menu prefabs (set by the scene's data), one per menu type.</summary>
        public List<Menu> MenuPrefabs = new List<Menu>();
        /// <summary>The menu opened when the scene starts.</summary>
        public Menu StartMenu;

        readonly List<Menu> _stack = new List<Menu>();
        readonly List<Menu> _closed = new List<Menu>();   // kept instances of menus that do not destroy when closed

        internal static MenuManager Find()
        {
            var manager = FindObjectOfType<MenuManager>();
            if (manager == null) Debug.LogError("MenuManager: there is no MenuManager in the scene");
            return manager;
        }

        Menu Top => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;

        /// <summary>
        /// Puts the menu T on top: a menu T already in the stack comes back to the top (the menus above it close), a
        /// kept closed one is shown again, otherwise its prefab is instantiated.
        /// </summary>
        internal void OpenMenu<T>() where T : Menu => OpenMenu(typeof(T));

        void Start()
        {
            if (StartMenu != null) OpenMenu(StartMenu.GetType());
        }

        void OpenMenu(System.Type type)
        {
            Prune();
            var open = _stack.LastOrDefault(type.IsInstanceOfType);
            if (open != null)
            {
                while (Top != open) Close(Top);
                Refresh();
                return;
            }

            var below = Top;
            Menu menu = _closed.FirstOrDefault(type.IsInstanceOfType);
            if (menu != null)
            {
                _closed.Remove(menu);
                _stack.Add(menu);
                menu.gameObject.SetActive(true);
            }
            else
            {
                var prefab = MenuPrefabs.FirstOrDefault(type.IsInstanceOfType);
                if (prefab == null) { Debug.LogError("MenuManager: no prefab for the menu " + type.Name); return; }
                menu = Instantiate(prefab);
                _stack.Add(menu);
            }

            var canvas = menu.GetCanvas();
            var belowCanvas = below != null ? below.GetCanvas() : null;
            if (canvas != null) canvas.sortingOrder = belowCanvas != null ? belowCanvas.sortingOrder + 1 : 0;
            Refresh();
        }

        internal void CloseMenu<T>() where T : Menu
        {
            Prune();
            var menu = _stack.OfType<T>().LastOrDefault();
            if (menu == null) { Debug.LogWarning("MenuManager: the menu " + typeof(T).Name + " is not open"); return; }
            Close(menu);
            Refresh();
        }

        internal void CloseMenu(Menu menu)
        {
            Prune();
            if (!_stack.Contains(menu)) { Debug.LogWarning("MenuManager: the menu " + menu.name + " is not open"); return; }
            Close(menu);
            Refresh();
        }

        void Close(Menu menu)
        {
            _stack.Remove(menu);
            if (menu.DestroyWhenClosed) Destroy(menu.gameObject);
            else
            {
                menu.gameObject.SetActive(false);
                _closed.Add(menu);
            }
        }

        // From the top down, menus are active until one that hides the menus underneath it.
        void Refresh()
        {
            bool visible = true;
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                if (_stack[i].gameObject.activeSelf != visible) _stack[i].gameObject.SetActive(visible);
                if (_stack[i].DisableMenusUnderneath) visible = false;
            }
        }

        void Prune()
        {
            _stack.RemoveAll(m => m == null);
            _closed.RemoveAll(m => m == null);
        }

        void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape)) return;
            Prune();
            if (Top != null) Top.OnBackPressed();
        }
    }
}
