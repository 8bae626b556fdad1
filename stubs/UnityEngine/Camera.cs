// Stand-in for Camera: orthographic projection over a 1920x1080 screen.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5;
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public bool orthographic { get; set; } = true;
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        /// <summary>
        /// Always projects orthographically and ignores the camera's rotation, unlike Unity, which
        /// honours both.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var pos = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(pos.x + (p.x / Screen.width * 2 - 1) * w, pos.y + (p.y / Screen.height * 2 - 1) * h, pos.z + p.z);
        }
    }
}
