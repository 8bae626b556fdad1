// Stand-in for BattleTanks2's HTTPSender: sends requests with UnityWebRequest; a request that must reach the server stays
// queued until it is sent, and ResendAll tries the queue again.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class HTTPSender : MonoBehaviour
{
    static HTTPSender _instance;

    /// <summary>The live sender, or a new kept one.</summary>
    public static HTTPSender Instance => KeptInstance.Get(ref _instance);

    readonly List<HTTPRequest> _queue = new List<HTTPRequest>();

    /// <summary>Stand-in state for tests: the requests waiting to reach the server.</summary>
    public IReadOnlyList<HTTPRequest> Queue => _queue;

    /// <summary>
    /// Sends the request. replaceQueued drops a queued request to the same URL first; keepUntilSent keeps the request
    /// queued until the server has taken it (else a failure drops it).
    /// </summary>
    public void Send(HTTPRequest request, bool replaceQueued, bool keepUntilSent)
    {
        if (replaceQueued) _queue.RemoveAll(r => r.Url == request.Url);
        if (keepUntilSent) _queue.Add(request);
        StartCoroutine(Perform(request));
    }

    public void Clear()
    {
        Debug.Log($"HTTPSender: cleared {_queue.Count} queued requests");
        _queue.Clear();
    }

    public void ResendAll()
    {
        var waiting = _queue.Where(r => !r.InFlight).ToList();
        if (waiting.Count > 0) Debug.Log($"HTTPSender: resending {waiting.Count} queued requests");
        foreach (var request in waiting) StartCoroutine(Perform(request));
    }

    IEnumerator Perform(HTTPRequest request)
    {
        request.InFlight = true;
        // The networking stand-in sends no request body or headers, so the arguments go in the query string.
        var web = new UnityWebRequest(request.Url + Query(request.Args), request.Method.ToString());
        web.timeout = request.Timeout;
        using (web)
        {
            yield return web.SendWebRequest();
            request.InFlight = false;
            if (web.isNetworkError || web.isHttpError)
            {
                Debug.Log($"HTTPSender: {request.Method} {request.Url} failed: {web.error}" +
                          (_queue.Contains(request) ? $" (kept in the queue, {_queue.Count} waiting)" : ""));
            }
            else
            {
                _queue.Remove(request);
                Debug.Log($"HTTPSender: {request.Method} {request.Url} sent");
            }
        }
    }

    static string Query(Dictionary<string, string> args) =>
        args.Count == 0 ? "" : "?" + string.Join("&", args.Select(a => System.Uri.EscapeDataString(a.Key) + "=" + System.Uri.EscapeDataString(a.Value ?? "")));
}
