using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server.Models;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Solvario.Fivem.Common.Server.Models
{
    public class HttpHelper : ServerCommonScript
    {
        /// <summary>
        /// Keyed by the token that PerformHttpRequestInternal returns. OnHttpResponse fills an
        /// entry and Http removes it once it has read it. An entry that arrives after Http gave up
        /// is never removed.
        /// </summary>
        internal readonly static Dictionary<int, Dictionary<string, object>> _responseDictionary = new Dictionary<int, Dictionary<string, object>>();

        /// <summary>
        /// Handler for http response
        /// </summary>
        /// <param name="token">The response token</param>
        /// <param name="status">The returned status code</param>
        /// <param name="content">The returned content of response.</param>
        /// <param name="header">The returned headers for the reposnse.</param>
        /// <param name="errorContent">The error content of the request.</param>
        [EventHandler("__cfx_internal:httpResponse")]
        internal void OnHttpResponse(int token, int status, string content, dynamic header, string errorContent)
        {
            // Make return dictionary
            var returnData = new Dictionary<string, object>()
            {
                { "headers", header },
                { "status", status },
                { "content", content ?? errorContent },
            };

            // Set internally
            _responseDictionary[token] = returnData;
        }

        /// <summary>
        /// Parses a numeric status into a status code
        /// </summary>
        /// <param name="status">Status returned</param>
        /// <returns>Status code</returns>
        internal static HttpStatusCode ParseStatusInternal(int status)
        {
            return (HttpStatusCode)status;
        }

        /// <summary>
        /// Parses RequestResponse object into return type
        /// </summary>
        /// <param name="requestResponse">Response returned</param>
        /// <returns>Request Response</returns>
        internal static RequestResponse ParseRequestResponseInternal(IDictionary<string, dynamic> requestResponse)
        {
            // A null response here means Http timed out or threw.
            if (requestResponse != null)
            {
                return new RequestResponse()
                {
                    status = ParseStatusInternal(requestResponse["status"]),
                    headers = ParseHeadersInternal(requestResponse["headers"]),
                    content = (string)requestResponse["content"]
                };
            }
            // A null response is reported as 500 with no headers and empty content, so callers
            // never get a null response object.
            return new RequestResponse() { status = HttpStatusCode.InternalServerError, headers = new WebHeaderCollection(), content = "" };
        }

        /// <summary>
        /// Parses dynamic type into web header collection
        /// </summary>
        /// <param name="headerDyn"></param>
        /// <returns></returns>
        internal static WebHeaderCollection ParseHeadersInternal(dynamic headerDyn)
        {
            WebHeaderCollection webHeaders = new WebHeaderCollection();
            // This cast throws if the header object is not a string-keyed dictionary.
            IDictionary<string, object> headerResponse = (IDictionary<string, object>)headerDyn;

            foreach (var entry in headerResponse)
            {
                // Add throws on header names or values that WebHeaderCollection rejects, and
                // ParseRequestResponseInternal does not catch this.
                webHeaders.Add(entry.Key, entry.Value.ToString());
            }

            return webHeaders;
        }

        internal static async Task<Dictionary<string, dynamic>> Http(string url, string method, string data, dynamic headers)
        {
            var obj = new RequestDataInternal() { url = url, method = method, data = data, headers = headers };

            try
            {
                // The loop runs 50 times with a 100 ms delay each time, so it waits about 5
                // seconds, not the 10 seconds in the log message.
                int timeout = 50;
                var strObj = Json.Stringify(obj);

                // Execute perform request
                var token = API.PerformHttpRequestInternal(strObj, Encoding.UTF8.GetByteCount(strObj));

                // The loop exits as soon as the response handler has stored the token, or when the
                // timeout counter reaches zero.
                while (!_responseDictionary.ContainsKey(token) && timeout > 0)
                {
                    timeout--;
                    await BaseScript.Delay(100);
                }

                // A response that arrives on the last delay is still used, because the dictionary
                // is checked again before treating it as a timeout.
                if (!_responseDictionary.ContainsKey(token) && timeout == 0)
                {
                    Debug.WriteLine($"HTTP request to {url} timed out after 10 seconds. Request body:");
                    Debug.WriteLine(data);
                    return null;
                }

                // The response is read before it is removed, so the token's entry does not stay in
                // the dictionary.
                var responseDictionary = _responseDictionary[token];

                _responseDictionary.Remove(token);

                return responseDictionary;
            }
            catch
            {
                // Any exception, including a failed serialize or native call, becomes null and
                // then a 500 result in Request.
                return null;
            }
        }

        /// <summary>
        /// Requests the given url
        /// </summary>
        /// <returns>Request response</returns>
        public async Task<RequestResponse> Request(string url, string method = "GET", string data = "", Dictionary<string, string> headers = null)
        {
            // A null headers argument becomes an empty dictionary, so headers is never null in the
            // request payload.
            var response = await Http(url, method, data, headers ?? new Dictionary<string, string>());
            return ParseRequestResponseInternal(response);
        }
    }
}
