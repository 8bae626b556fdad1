/*
 * Component holding a PlayerReward.ShowPlace value set per object in the scene.
 */
using UnityEngine;

using UnityEngine.Assertions;

public class AchivementAnnouncersContainer : MonoBehaviour
{
     public PlayerReward.ShowPlace PlaceForShowing;
}
