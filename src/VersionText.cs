/*
 * Sets this object's Text to the "version" text resource on each enable, if that resource exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour {

	void OnEnable () {
        var version = Resources.Load("version") as TextAsset;
        if (version != null) GetComponent<Text>().text = version.text;
    }
	
}
