using System.Net;
using CitizenFX.Core;

using static CitizenFX.Core.Native.API;

namespace Solvario.Fivem.Common.Server.Models
{
    public struct RequestResponse
    {
        public string content;

        public HttpStatusCode status;

        public WebHeaderCollection headers;
    }
}
