/*
 * Survives one scene load. On the next sceneLoaded event it unsubscribes, triggers the animator's
 * loaded state and destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChangePopup : MonoBehaviour 
{
	Animator _animator;

	void Start()
	{
		DontDestroyOnLoad (gameObject);

		_animator = GetComponent<Animator> ();

		SceneManager.sceneLoaded += SceneLoaded;
	}

	void SceneLoaded(Scene scene, LoadSceneMode loadmode)
	{
		SceneManager.sceneLoaded -= SceneLoaded;

		_animator.SetTrigger ("loaded");

		Destroy (gameObject);
	}
}
