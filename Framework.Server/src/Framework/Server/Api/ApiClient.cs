/*
 * Sends HTTP requests to a backend API whose address and key come from server convars, read once
 * when the type is first initialised. Both request methods prepend the shared base path, escape
 * '#' and send through the inherited _httpHelper with the same headers. PerformAsync reduces the
 * reply to its body or null, while PerformAsyncResponse returns the raw response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using static CitizenFX.Core.Native.API;
using static Solvario.Fivem.Common.Server.ServerCommonScript;
using static Solvario.Fivem.Framework.Server.Api.ApiClient;
using static Solvario.Fivem.Common.Json;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Common.Server.Models;

namespace Solvario.Fivem.Framework.Server.Api
{
	public class ApiClient : ServerCommonScript
	{
		/// <summary>
		/// Only "true", in any letter case, sets a flag; a missing convar or any other value leaves
		/// it false. These three fields must stay above _apiUrl, because static initializers run in
		/// text order.
		/// </summary>
		internal static readonly bool isLocal = GetConvar("api_local", "false").ToLower() == "true";
		internal static readonly bool isBeta = GetConvar("api_beta", "false").ToLower() == "true";
		internal static readonly bool isStaging = GetConvar("api_staging", "false").ToLower() == "true";
		/// <summary>
		/// With several flags set, local wins, then beta, then staging; with none set, the last
		/// address is used.
		/// </summary>
		internal static readonly string _apiUrl = isLocal ? "http://localhost:5000" : isBeta ? "https://beta-api.example" : isStaging ? "https://staging-api.example" : "https://api.example";
		internal static readonly string _apiKey = GetConvar("seltaria_api_key", "");
		internal static string _baseUrl = $"{_apiUrl}/api/";
		internal static readonly Dictionary<string, string> _headers = new Dictionary<string, string>
		{
			{ "X-SELTARIA-FIVEMKEY", _apiKey },
			{ "Content-Type", "application/json" }
		};

		public static async Task<string> PerformAsync(string url, string method = "GET", string bodyData = "")
		{
			// A raw '#' would start a URL fragment and be cut from the path, so a value like A#1
			// is sent as A%231.
			var fullUrl = (_baseUrl + url).Replace("#", "%23");
			RequestResponse response = await _httpHelper.Request(fullUrl, method, bodyData, _headers);

			// Any status outside 200–299 is logged with the body and returned as null, so the
			// status code is lost.
			if ((int)response.status < 200 || (int)response.status >= 300)
			{
				Debug.WriteLine($"Failed request {response.content}");
				return null;
			}

			return response.content;
		}

		public static async Task<RequestResponse> PerformAsyncResponse(string url, string method = "GET", string bodyData = "")
		{
			var fullUrl = (_baseUrl + url).Replace("#", "%23");
			// This path does no status check, so the caller must read response.status itself.
			return await _httpHelper.Request(fullUrl, method, bodyData, _headers);
		}
	}
}
