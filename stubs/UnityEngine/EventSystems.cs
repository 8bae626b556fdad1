// Stand-in for UnityEngine.EventSystems: the scene's EventSystem; headless, the pointer is over no UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>The enabled EventSystem of the scene, or null when there is none.</summary>
        public static EventSystem current { get; set; }

        /// <summary>Nothing is drawn, so no pointer is over a UI object unless a test sets this.</summary>
        [System.NonSerialized] public bool pointerOverUI;

        public bool IsPointerOverGameObject(int pointerId) => pointerOverUI;

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }
    }
}
