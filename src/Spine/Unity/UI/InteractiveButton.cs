using UnityEngine;


namespace Spine.Unity.UI {
/// <summary>
/// Holds no members; it only gives objects a component of this type.
/// </summary>
public class InteractiveButton : MonoBehaviour {
}// class InteractiveButton
}// namespace Spine.Unity.UI
