/*
 * Startup splash that waits for a remote game config and in-app purchase initialization before
 * loading the MainMenu scene. Start schedules the config request after 1 s, a load attempt after 5
 * s, an abort after 8 s and an unconditional LoadMenu after 10 s. TryLoadMenu loads only when the
 * config is marked updated and purchasing is initialized, or when the device is offline. The init
 * callbacks and AbortRequests also call it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;


public class PreloadSplash : MonoBehaviour {
    private bool _configUpdated = false;

    private UnityWebRequest _gameConfigRequest;

    /// <summary>
    /// With 2, the first two init failures are counted and the third unsubscribes and tries to
    /// load.
    /// </summary>
    private int _retries = 2;

    /// <summary>
    /// Seconds, passed to UnityWebRequest.timeout.
    /// </summary>
    int _requestTimeout = 5;
    float _requestAbortTimeout = 8f;

    #region RemoteHost
    string _gameConfigHost = "https://config.example/";
    string _gameConfigPath = "config/v2/";
    #endregion

    [ContextMenu("Test")]
    void Test() {
        Debug.Log(Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.Days[0].Value.ToString());
    }

	// Use this for initialization
	void Start () {
        EasyMobile.InAppPurchasing.InitializeFailed += InitializeFailed;
        EasyMobile.InAppPurchasing.InitializeSucceeded += InitializeSucceeded;
        EasyMobile.InAppPurchasing.IsInitialized();
		// The menu loads after 10 s whatever the state of config and purchasing.
		Invoke("LoadMenu", 10f);

        Amplitude amplitude = Amplitude.Instance;
        amplitude.logging = false;
        amplitude.init("YOUR_AMPLITUDE_API_KEY");

        Invoke("UpdateGameConfig", 1f);
        Invoke("TryLoadMenu", 5f);
        Invoke("AbortRequests", _requestAbortTimeout);
	}

    private void AbortRequests()
    {
        // After 8 s without a config the flag is set anyway, so the menu waits only on purchasing;
        // any exception from Abort is ignored.
        if (!_configUpdated) {
            _configUpdated = true;
            try {
                _gameConfigRequest.Abort();
            }
            catch {}
        }
        TryLoadMenu();
    }

    void TryLoadMenu()
    {
        var menuCanLoad = _configUpdated && EasyMobile.InAppPurchasing.IsInitialized();
        // Offline devices load straight away.
        if (menuCanLoad || Application.internetReachability == NetworkReachability.NotReachable) {
            LoadMenu();
        }
    }

    void UpdateGameConfig()
    {
        StartCoroutine(GetGameConfig());
    }

    IEnumerator GetGameConfig() {

		var fullUrl = _gameConfigHost + _gameConfigPath;
		_gameConfigRequest = UnityWebRequest.Get(fullUrl);
        _gameConfigRequest.timeout = _requestTimeout;
        // The using block disposes the request once the response is handled.
        using (_gameConfigRequest) {
            yield return _gameConfigRequest.SendWebRequest();

			// Network and HTTP errors are logged and leave _configUpdated false, as does a parse or
			// apply exception.
			if (_gameConfigRequest.isNetworkError || _gameConfigRequest.isHttpError) {
				Debug.Log(_gameConfigRequest.error);
			} else {
				var jsonString = _gameConfigRequest.downloadHandler.text;
				var configUpdate = JsonUtility.FromJson<GameConfigUpdate>(jsonString);
				configUpdate.ApplyUpdate();
                AfterUpdateConfig();
                // Set only after the update was applied and player info refreshed.
                _configUpdated = true;
			}
		}
    }

    private void AfterUpdateConfig() {
        Singleton<AnalyticsManager>.Instance.SetPlayerInfo();
    }

    
    private void LoadMenu()
    {     
        // Detaches the init handlers before switching scenes.
        EasyMobile.InAppPurchasing.InitializeFailed -= InitializeFailed;
        EasyMobile.InAppPurchasing.InitializeSucceeded -= InitializeSucceeded;

		SceneManager.LoadScene("MainMenu");
    }
    
    private void OnDisable() { 
        EasyMobile.InAppPurchasing.InitializeFailed -= InitializeFailed;
        EasyMobile.InAppPurchasing.InitializeSucceeded -= InitializeSucceeded;
    }

    private void InitializeFailed() {
        if (_retries > 0) {
            _retries--;
        }else{
            EasyMobile.InAppPurchasing.InitializeFailed -= InitializeFailed;
            EasyMobile.InAppPurchasing.InitializeSucceeded -= InitializeSucceeded;
            TryLoadMenu();
        }
    }

    private void InitializeSucceeded() {
        EasyMobile.InAppPurchasing.InitializeFailed -= InitializeFailed;
        EasyMobile.InAppPurchasing.InitializeSucceeded -= InitializeSucceeded;
        // Called once init succeeds; it loads only if the config step is already done.
        TryLoadMenu();
    }
}
