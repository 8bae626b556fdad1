// Stand-in for UI Extensions' UIGrayscaleEffect: keeps the grayscale amount (0 = full colour, 1 = gray); nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UIGrayscaleEffect : MonoBehaviour
    {
        [SerializeField] float _grayscale;

        public void SetGrayscale(float amount) { _grayscale = Mathf.Clamp01(amount); }
    }
}
