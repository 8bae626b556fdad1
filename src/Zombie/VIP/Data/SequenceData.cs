/*
 * Inspector data for animation sequences: ordered elements, each naming a character controller, a
 * Spine animation, a loop flag and a wait.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

namespace Zombie.VIP.Data
{
    [System.Serializable]
    public class SequenceData
    {
        public List<SequenceElementData> sequenceElements;
    }

    [System.Serializable]
    public class SequenceElementData
    {
        public SpineController characterController;
        [SpineAnimation]
        public string animationName;
        public bool loop;
        /// <summary>
        /// Seconds to wait after starting this animation before the next element begins.
        /// </summary>
        public float delayAfterDisplay;
    }
}
