/*
 * An HTTP request's url, body, method and headers, serialized to JSON by HttpHelper.Http.
 */
namespace Solvario.Fivem.Common.Server.Models
{
    public struct RequestDataInternal
    {
        public string url;
        public string data;
        public string method;
        public dynamic headers;
    }
}
