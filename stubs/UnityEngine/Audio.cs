// Stand-in for Unity audio: clips, sources and the mixer keep state; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length = 1;
        public float length => m_Length;
    }
}
