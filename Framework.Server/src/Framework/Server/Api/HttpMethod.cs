/*
 * Named constants for the HTTP verb strings; the services here pass the same literals directly.
 */
namespace Solvario.Fivem.Framework.Server.Api
{
    public static class HttpMethod
    {
        public const string GET      = "GET";
        public const string POST     = "POST";
        public const string PUT      = "PUT";
        public const string DELETE   = "DELETE";
    }
}
