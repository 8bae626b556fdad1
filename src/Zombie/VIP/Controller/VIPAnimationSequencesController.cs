/*
 * Plays animation sequences in an endless cycle that starts at a random sequence and wraps around
 * the list. Each sequence triggers its elements in order, waiting each element's delay, then
 * returns every involved character to idle and pauses for _idleDuration. The list needs at least
 * one sequence, since index 0 is read even when it is empty.
 */
using System.Collections;
using Zombie.VIP.Data;
using UnityEngine;

namespace Zombie.VIP.Controller
{
    public class VIPAnimationSequencesController : MonoBehaviour
    {
        [Header("Sequences Options")]
        [SerializeField] private System.Collections.Generic.List<SequenceData> _sequences;
        [SerializeField] private float _idleDuration;

        private void Start()
        {
            StartCoroutine(DisplaySequences());
        }

        IEnumerator DisplaySequences()
        {
            int randomSequenceIndex = Random.Range(0, _sequences.Count);
            SequenceData sequenceData = _sequences[randomSequenceIndex];
            // The step wraps the index: with three sequences starting at 1, the order is 1, 2, 0,
            // 1, ... because at the last index i becomes -1 and then increments to 0, so the loop
            // never ends.
            for (int i = randomSequenceIndex; i < _sequences.Count; i = (i < _sequences.Count - 1) ? i : -1, i++)
            {
                sequenceData = _sequences[i];

                // Yielding the started coroutine waits until every element of the sequence has
                // played.
                yield return StartCoroutine(DisplaySequence(sequenceData.sequenceElements));
                ResetSequenceAnimations(sequenceData.sequenceElements);
                yield return new WaitForSeconds(_idleDuration);
            }
        }

        IEnumerator DisplaySequence(System.Collections.Generic.List<SequenceElementData> sequenceElements)
        {
            SequenceElementData sequenceElementData = null;
            for (int i = 0; i < sequenceElements.Count; ++i)
            {
                sequenceElementData = sequenceElements[i]; 
                
                sequenceElementData.characterController.StartAnimation(sequenceElementData.animationName, sequenceElementData.loop);
                
                // The wait also follows the last element, so that delay runs before the characters
                // are reset.
                yield return new WaitForSeconds(sequenceElementData.delayAfterDisplay);
            }
        }

        void ResetSequenceAnimations(System.Collections.Generic.List<SequenceElementData> sequenceElements)
        {
            for (int i = 0; i < sequenceElements.Count; ++i)
            {
                sequenceElements[i].characterController.Idle();
            }
        }
    }
}
