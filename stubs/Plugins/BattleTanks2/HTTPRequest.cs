// Stand-in for BattleTanks2's HTTP request record (the purchase-registration client's unit of work).
using System.Collections.Generic;

public class HTTPRequest
{
    public enum MethodType { POST, GET }

    public readonly string Url;
    public readonly Dictionary<string, string> Headers;
    public readonly Dictionary<string, string> Args;
    public readonly MethodType Method;
    /// <summary>Seconds before the request gives up (UnityWebRequest.timeout).</summary>
    public readonly int Timeout;
    internal bool InFlight;

    public HTTPRequest(string url, Dictionary<string, string> headers, Dictionary<string, string> args, MethodType method, int timeout)
    {
        Url = url;
        Headers = headers ?? new Dictionary<string, string>();
        Args = args ?? new Dictionary<string, string>();
        Method = method;
        Timeout = timeout;
    }
}
