/*
 * Debug component that sends an empty POST through the HTTPSender singleton and adds inspector
 * context-menu items that send, clear or resend its requests.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestRequestSender : MonoBehaviour
{
    private string testUrl = "api/test";

	// Use this for initialization
	void Start()
    {
	}
	
	public void TestSender()
    {
        string url = "http://appstore_purchases/" + testUrl;
        Dictionary<string, string> headers = new Dictionary<string, string>
        {
            { "app_version", Application.version },
            { "platform", ApplicationPlatform.Platform() },
            { "language", PlayerPrefs.GetString("Language", "en") }
        };
        var textArgs = new Dictionary<string, string>();
        // The request goes out with an empty text-argument dictionary, so only the headers carry
        // data.
        HTTPSender.Instance.Send(new HTTPRequest(url, headers, textArgs, HTTPRequest.MethodType.POST, 50), false, true);	
    }

    [ContextMenu("Clear")]
    void Clear()
    {
        HTTPSender.Instance.Clear();
    }

    [ContextMenu("Resend All")]
    void ResendAll()
    {
        HTTPSender.Instance.ResendAll();
    }

    [ContextMenu("Send")]
    void OnSend()
    {
        TestSender();
    }
}
