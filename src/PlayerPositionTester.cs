/*
 * Each frame, including in edit mode, moves this object to the stored level position at
 * PlayerIndex when that entry exists.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PlayerPositionTester : MonoBehaviour
{
    public int PlayerIndex;
	
	// Update is called once per frame
	void Update () 
    {
        Level level = FindObjectOfType<Level>();
        // Has no effect while the list is null or shorter than PlayerIndex + 1.
        if (level.PlayersPositions != null && level.PlayersPositions.Count > PlayerIndex)
        {
            transform.position = level.PlayersPositions[PlayerIndex];
        }
    }
}
