/*
 * Exposes a public OnClick method that a UI button event can be wired to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TestButton : MonoBehaviour 
{
	public void OnClick () 
	{

	}
}
