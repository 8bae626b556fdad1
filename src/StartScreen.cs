using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Opens the main menu as soon as it starts.
/// </summary>
public class StartScreen : SimpleMenu<StartScreen>
{
    // Use this for initialization
    void Start ()
    {      
        MainMenuScreen.Show();
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}  
}
