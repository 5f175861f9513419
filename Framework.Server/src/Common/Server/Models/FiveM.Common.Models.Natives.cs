/*
 * Plain data shapes for the server side: a kind of game entity, and the fields of an outgoing HTTP
 * request and of its reply.
 */
using CitizenFX.Core;
using Solvario.Fivem.Framework.Server.Api;
using System.Net;

namespace Solvario.Fivem.Common.Server.Models
{
    public enum EntityType
    {
        Unknown = 0,
        Ped = 1,
        Vehicle = 2,
        Prop = 3
    }

    public struct RequestDataInternal
    {
        public string url;
        public string data;
        public string method;
        /// <summary>
        /// Typed dynamic, so the shape of the headers is checked only at run time.
        /// </summary>
        public dynamic headers;
    }

    public struct RequestResponse
    {
        public string content;
        public HttpStatusCode status;
        public WebHeaderCollection headers;
    }
}
