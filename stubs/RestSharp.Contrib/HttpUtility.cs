// Stand-in for RestSharp.Contrib.HttpUtility: URL decoding ('+' and %xx, UTF-8) over System.Net.WebUtility.
using System.Net;

namespace RestSharp.Contrib
{
    public sealed class HttpUtility
    {
        public static string UrlDecode(string str)
        {
            return WebUtility.UrlDecode(str);
        }
    }
}
