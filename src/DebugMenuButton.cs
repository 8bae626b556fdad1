/*
 * Loads the scene named DebugMenu, replacing the current scene, when ShowMenu is called.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class DebugMenuButton : MonoBehaviour
{	
	
	public void ShowMenu() 
	{
		SceneManager.LoadScene("DebugMenu");	
	}
}
