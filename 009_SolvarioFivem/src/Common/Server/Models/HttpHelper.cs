using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Server.Models
{
    public struct RequestDataInternal
    {
        public string url;
        public string data;
        public string method;
        public dynamic headers;
    }

    public struct RequestResponse
    {
        public string content;
        public HttpStatusCode status;
        public WebHeaderCollection headers;
    }

    public class HttpHelper : ServerCommonScript
    {
        internal static readonly Dictionary<int, Dictionary<string, dynamic>> _responseDictionary =
            new Dictionary<int, Dictionary<string, dynamic>>();

        [EventHandler("__cfx_internal:httpResponse")]
        internal void OnHttpResponse(int token, int status, string content, dynamic header, string errorContent)
        {
            var responseData = new Dictionary<string, dynamic>
            {
                ["headers"] = header,
                ["status"] = status,
                ["content"] = content ?? errorContent
            };

            _responseDictionary[token] = responseData;
        }

        internal static HttpStatusCode ParseStatusInternal(int status)
        {
            return (HttpStatusCode) Enum.ToObject(typeof(HttpStatusCode), status);
        }

        internal static RequestResponse ParseRequestResponseInternal(IDictionary<string, dynamic> requestResponse)
        {
            if (requestResponse != null)
                return new RequestResponse
                {
                    status = ParseStatusInternal(requestResponse["status"]),
                    headers = ParseHeadersInternal(requestResponse["headers"]),
                    content = requestResponse["content"]
                };

            return new RequestResponse
                {status = HttpStatusCode.InternalServerError, headers = new WebHeaderCollection(), content = ""};
        }

        internal static WebHeaderCollection ParseHeadersInternal(dynamic headerDyn)
        {
            var headers = new WebHeaderCollection();

            IDictionary<string, dynamic> headerDictionary = headerDyn;
            foreach (var kvp in headerDictionary) headers.Add(kvp.Key, kvp.Value.ToString());

            return headers;
        }


        internal static async Task<Dictionary<string, dynamic>> Http(
            string url,
            string method,
            string data,
            dynamic headers
        )
        {
            var request = new RequestDataInternal
            {
                url = url,
                method = method,
                data = data,
                headers = headers
            };
            try
            {
                var timeout = 50;
                var json = Json.Stringify(request);
                var token = API.PerformHttpRequestInternal(json, json.Length);
                while (!_responseDictionary.ContainsKey(token) && timeout > 0)
                {
                    timeout--;
                    await Delay(100);
                }

                if (!_responseDictionary.ContainsKey(token) && timeout == 0)
                {
                    Debug.WriteLine($"HTTP request to {url} timed out after 10 seconds. Request body:");
                    Debug.WriteLine(data);
                    return null;
                }

                var data2 = _responseDictionary[token];
                _responseDictionary.Remove(token);

                return data2;
            }
            catch
            {
                return null;
            }
        }
        
        public async Task<RequestResponse> Request(
            string url,
            string method = "GET",
            string data = "",
            Dictionary<string, string> headers = null
        )
        {
            var response = await Http(url, method, data, headers ?? new Dictionary<string, string>());
            return ParseRequestResponseInternal(response);
        }
    }
}
