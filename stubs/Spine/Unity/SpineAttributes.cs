// Stand-in for spine-unity's inspector attributes SpineAnimation, SpineEvent, SpineBone and SpineSlot (markers only).
using System;

namespace Spine.Unity
{
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class SpineAttributeBase : Attribute
    {
        /// <summary>The field holding the skeleton whose names the inspector offers.</summary>
        public string dataField = "";
    }

    public class SpineAnimation : SpineAttributeBase { public SpineAnimation(string dataField = "") { this.dataField = dataField; } }
    public class SpineEvent : SpineAttributeBase { public SpineEvent(string dataField = "") { this.dataField = dataField; } }
    public class SpineBone : SpineAttributeBase { public SpineBone(string dataField = "") { this.dataField = dataField; } }
    public class SpineSlot : SpineAttributeBase { public SpineSlot(string dataField = "") { this.dataField = dataField; } }
}
