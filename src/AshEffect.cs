/*
 * Turns the effect 180 degrees around Y for a character marked IsLeft, and otherwise leaves its
 * rotation unchanged.
 */
using UnityEngine;
using Spine.Unity;

public class AshEffect: MonoBehaviour
{
    public void Activate(SpineController spine)
    {
        if (spine.Character.IsLeft)
        {
            transform.rotation = Quaternion.Euler(0, 180, 0); 
        }
    }
}
