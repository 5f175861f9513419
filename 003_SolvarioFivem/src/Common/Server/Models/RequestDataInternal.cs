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
