using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CitizenFX.Core;

using static CitizenFX.Core.Native.API;

namespace Solvario.Fivem.Common.Server.Models
{
    public class HttpHelper : ServerCommonScript
    {
        internal static readonly Dictionary<int, Dictionary<string, object>> _responseDictionary =
            new Dictionary<int, Dictionary<string, object>>();

        [EventHandler("__cfx_internal:httpResponse")]
        internal void OnHttpResponse(int token, int status, string content, dynamic header, string errorContent)
        {
            Dictionary<string, object> specialArguments = new Dictionary<string, object>(3)
            {
                ["headers"] = header,
                ["status"] = status,
                ["content"] = content ?? errorContent
            };
            HttpHelper._responseDictionary[token] = specialArguments;
        }

        internal static HttpStatusCode ParseStatusInternal(int status)
        {
            return (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), status);
        }

        internal static RequestResponse ParseRequestResponseInternal(IDictionary<string, dynamic> requestResponse)
        {
            if (requestResponse != null)
            {
                return new RequestResponse()
                {
                    status = ParseStatusInternal(requestResponse["status"]),
                    headers = ParseHeadersInternal(requestResponse["headers"]),
                    content = requestResponse["content"]
                };
            }
            return new RequestResponse()
            {
                status = HttpStatusCode.InternalServerError,
                headers = new WebHeaderCollection(),
                content = ""
            };
        }

        internal static WebHeaderCollection ParseHeadersInternal(dynamic headerDyn)
        {
            WebHeaderCollection httpheaders = new WebHeaderCollection();
            IDictionary<string, object> dictionary = (IDictionary<string, object>)headerDyn;
            foreach (KeyValuePair<string, object> keyValuePair in dictionary)
            {
                httpheaders.Add(keyValuePair.Key, keyValuePair.Value.ToString());
            }
            return httpheaders;
        }

        internal static async Task<Dictionary<string, object>> Http(
          string url,
          string method,
          string data,
          object headers)
        {
            RequestDataInternal requestData = new RequestDataInternal()
            {
                url = url,
                method = method,
                data = data,
                headers = headers
            };
            try
            {
                int timeout = 50;
                string jsonData = Json.Stringify(requestData);
                int token = PerformHttpRequestInternal(jsonData, jsonData.Length);
                while (!HttpHelper._responseDictionary.ContainsKey(token) && timeout > 0)
                {
                    timeout--;
                    await BaseScript.Delay(100);
                }

                if (!HttpHelper._responseDictionary.ContainsKey(token) && timeout == 0)
                {
                    string message = "HTTP request to " + url + " timed out after 10 seconds. Request body:";
                    Debug.WriteLine(message);
                    Debug.WriteLine(data);
                    return null;
                }
                Dictionary<string, object> specialArguments = HttpHelper._responseDictionary[token];
                HttpHelper._responseDictionary.Remove(token);
                return specialArguments;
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
          Dictionary<string, string> headers = null)
        {
            Dictionary<string, object> dictionary = await Http(url, method, data, headers ?? new Dictionary<string, string>());
            return ParseRequestResponseInternal(dictionary);
        }
    }
}
