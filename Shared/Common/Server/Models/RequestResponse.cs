/*
 * Result of HttpHelper.Request: body content, status code and response headers.
 */
using System.Net;

namespace Solvario.Fivem.Common.Server.Models
{
    public struct RequestResponse
    {
        public string content;
        public HttpStatusCode status;
        public WebHeaderCollection headers;
    }
}
