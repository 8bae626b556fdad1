/*
 * Empty MonoBehaviour with no members; attaching it to an object adds no behavior.
 */
using UnityEngine;

public class FacebookIntegration : MonoBehaviour {
	
}
