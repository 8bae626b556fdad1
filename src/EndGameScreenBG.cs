/*
 * Forwards the background's animation-end call to EndGameScreen.OnSkipDoubleGoldEndAnimation.
 */
using UnityEngine;

public class EndGameScreenBG : MonoBehaviour
{
    public EndGameScreen EndGameScreen;
    public void OnAnimationEnd()
    {
        EndGameScreen.OnSkipDoubleGoldEndAnimation();
    }
}
