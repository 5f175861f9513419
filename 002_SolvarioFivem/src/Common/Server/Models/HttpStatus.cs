using System;
using System.Net;

namespace Solvario.Fivem.Common.Server.Models
{
    public struct RequestDataInternal
    {
        public string url;
        public string data;
        public string method;
        public dynamic headers; // Nullable
    }

    public struct RequestResponse
    {
        public string content;
        public HttpStatusCode status;
        public WebHeaderCollection headers;
    }



}
