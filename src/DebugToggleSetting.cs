using UnityEngine;
using UnityEngine.UI;

public class DebugToggleSetting : MonoBehaviour 
{
	public string Name;
	public string Code;
	public bool byDefault;


	Text _text;

	void Start () 
	{
		_text = GetComponentInChildren<Text>();
		UpdateText();
	}

	void UpdateText()
	{
		// Displays byDefault when no value is stored, as Toggle reads it.
		_text.text = string.Format("{0}: {1}", Name, CustomPlayerPrefs.GetBool(Code, byDefault));
	}

	public void Toggle()
	{
		// toggling the settings on click event
		var result = CustomPlayerPrefs.GetBool(Code, byDefault);
		if(result)
		{ 
			CustomPlayerPrefs.SetBool(Code, false);
		} 
		else 
		{
			CustomPlayerPrefs.SetBool(Code, true);
		}
		// Saved immediately so the debug setting persists even if the app is killed.
		CustomPlayerPrefs.Save();
		
		UpdateText();
	}
	
}
