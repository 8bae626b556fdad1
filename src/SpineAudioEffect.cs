/*
 * Serializable pairing of a Spine event and animation name with an audio clip.
 */
using UnityEngine;
using Spine.Unity;

[System.Serializable]
public class SpineAudioEffect
{
    [SpineEvent]
    public string EventName;

    [SpineAnimation]
    public string AnimationName;
    public AudioClip Clip = null;
}
