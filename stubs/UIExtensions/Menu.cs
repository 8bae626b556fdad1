// Stand-in for the UI Extensions menu system's menus: Menu, Menu<T> (one live instance per type) and SimpleMenu<T>.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public abstract class Menu : MonoBehaviour
    {
        /// <summary>Closing destroys the menu (else it is only deactivated and reused on the next open).</summary>
        public bool DestroyWhenClosed = true;
        /// <summary>While this menu is on top, the menus under it are deactivated.</summary>
        public bool DisableMenusUnderneath = true;

        /// <summary>The back key (sent by MenuManager to the top menu): closes this menu.</summary>
        public virtual void OnBackPressed()
        {
            var manager = MenuManager.Find();
            if (manager != null) manager.CloseMenu(this);
        }

        public Canvas GetCanvas() => GetComponent<Canvas>();
    }

    public abstract class Menu<T> : Menu where T : Menu<T>
    {
        public static T Instance { get; private set; }

        private void Awake() { Instance = (T)this; }

        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Asks the scene's MenuManager to open the menu T on top.</summary>
        protected static void Open()
        {
            var manager = MenuManager.Find();
            if (manager != null) manager.OpenMenu<T>();
        }

        /// <summary>Asks the scene's MenuManager to close the menu T.</summary>
        protected static void Close()
        {
            var manager = MenuManager.Find();
            if (manager != null) manager.CloseMenu<T>();
        }
    }

    public abstract class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
    {
        public static void Show() { Open(); }
    }
}
