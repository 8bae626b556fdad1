/*
 * Parses attribution conversion JSON, keeps its lowercased status in the static AdNetwork and
 * registers the device ID with that status in the payments service.
 */
using UnityEngine;

public class AppsFlyerConversionData {
	public string af_message;
	public string af_status;
	public string is_first_launch;
}

public class AppsFlyerTrackerHandler : MonoBehaviour {

	public static string AdNetwork;

	public static void didReceiveConversionData(string conversionData)
	{
		Debug.Log("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionData);
		// Kept only when FromJson returns null.
		string status = "organic";

		AppsFlyerConversionData result = JsonUtility.FromJson<AppsFlyerConversionData>(conversionData);
		if (result != null)
		{ 
			status = result.af_status;
			Debug.Log("AppsFlyerTrackerCallbacks:: User Type = " + status);
		}

		// The same lowercased status goes to both AdNetwork and the registration call.
		AdNetwork = status.ToLower();

		Singleton<PaymentsAppStoreService>.Instance.RegisterUser(
			Singleton<GameManager>.Instance.DeviceID,
			status.ToLower());
	}
}
