//======================================================================================================
// The CYRATIA game protocol over HTTP, as this client speaks it (a server must speak the same).
//
// Request
//   One request per API call, on its own HTTP request:
//     POST {Host}/{API}                    e.g. POST http://127.0.0.1:18480/API/JoinGuest
//     Content-Type: text/plain; charset=utf-8, body = the request body (below)
//   (a context with Method GET sends GET {Host}/{API}?data={url-escaped body} instead.)
//   {Host} is ServiceRequestContext.ConfiguredHost (environment variable CYRATIA_API_HOST, else
//   Host= in [CYRATIA.Managed.Network.ServiceRequestContext] of Resources/Config/Game.ini); only
//   when that is empty, the context's Host. {API} is the API name (Auth, JoinGuest, UserInfo, ...).
//   Headers:
//     User-Agent:           context UserAgent ("Telnolor")
//     Authorization:        context Authorization ("FBAuth")
//     X-CYRATIA-Version:    context Version (the protocol version, 1)
//     X-CYRATIA-Platform:   (int)context PlatformType
//     X-CYRATIA-Market:     (int)context MarketType
//     X-CYRATIA-Pad:        a random integer in [PadMin, PadMax], new for each request
//     X-CYRATIA-Signature:  lowercase hex HMAC-SHA256, key = UTF-8 of HMacSecret, message = UTF-8 of
//                           API + "\n" + Pad + "\n" + SvcSecret + "\n" + body
//     X-CYRATIA-Session:    "{Exp}:{ServerExp}", the two public values of the agreed session key;
//                           absent until a key has been agreed
//
// Body (request and response alike)
//   body = Base64( UTF-8( Base64( IV(16 bytes) + AES-CBC-PKCS7( UTF-8(json), key, IV ) ) ) )
//   i.e. EncryptExtensions.ToAESEncrypt(json, secret, 128).EncodeBase64(), and back with
//   DecodeBase64().ToAESDecrypt(secret, 128). The IV is random per message; the AES-128 key is the
//   first 16 bytes of the UTF-8 of the secret. json is the request object (HHProtocol.*Request
//   or a flat object with SessionID and the API's fields) as the client serialized it.
//   The secret:
//     - before a session key is agreed: "abcd1234abcd1234abcd1234abcd1234";
//     - after: the lowercase hex SHA256 of the decimal text of the agreed key
//       (Key.ToString().ComputeHashString(HashType.SHA256)).
//   The server answers with the same secret that opened the request (so the Auth response still
//   uses the secret the Auth request used). Request without X-CYRATIA-Session: the initial secret;
//   with it: the key of that Exp:ServerExp pair.
//
// Session key exchange (Diffie-Hellman over P = 83, G = 8, see SessionKey)
//   1. The client picks a, sends API "Auth" with {"Exp": G^a mod P}.
//   2. The server picks b in [2, P-2], answers (AuthResponse) {"Fault":{...}, "ServerExp": G^b mod P,
//      "ClientVer", "PatchVer", "PatchURL"} and keeps Key = Exp^b mod P for the pair Exp:ServerExp.
//   3. The client makes Key = ServerExp^a mod P; from then on every request carries
//      X-CYRATIA-Session: Exp:ServerExp and is encrypted with that key's secret.
//
// Response
//   HTTP 200, body as above holding the API's response JSON (HHProtocol.*Response): every response
//   has "Fault": {"HasError": bool, "Code": int, "Message": string, "RedirectURL": string}
//   (CYRATIA.Managed.FaultData); HasError with a negative Code is an error shown to the player
//   (-999 closes the app), the other fields carry the API's result.
//   An API the server does not know: the plain text body "UnknownAction" (any status), which the
//   client reads as an empty reply.
//   The server cannot be reached, times out, or answers another HTTP status: NetHttpClient hands
//   its caller a fault of its own, encrypted with the session's secret like a response:
//   {"Fault":{"HasError":true,"Code":-1 (no answer) or -{status},"Message":"...","RedirectURL":""}}.
//======================================================================================================
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using CYRATIA.Managed.Security;

namespace CYRATIA.Managed.Network
{
	/// <summary>
	/// Sends one API request of the protocol above and hands the response body (still encrypted)
	/// to DispatchHandler. ProcessIO blocks until the answer or the timeout, so the client calls it
	/// from its request thread (or, for the few calls that must finish at once, from the main
	/// thread).
	/// </summary>
	public class NetHttpClient
	{
		const int kAesKeySize = 128;
		const string kUnknownAction = "UnknownAction";

		// One connection pool for every request; each request has its own timeout.
		static readonly HttpClient s_http = new HttpClient(new HttpClientHandler() { UseProxy = false })
		{
			Timeout = System.Threading.Timeout.InfiniteTimeSpan,
		};
		static readonly object s_randomLock = new object();
		static readonly Random s_random = new Random();

		/// <summary>Receives the response body of each ProcessIO (see the top of this file).</summary>
		public event Action<string> DispatchHandler;

		/// <summary>The shared settings of the requests (host, headers, secrets, timeout).</summary>
		public ServiceRequestContext ReqContext { get; set; }

		/// <summary>
		/// Sends data (an encrypted request body) to the API and hands the answer to
		/// DispatchHandler: the response body, or a fault made here when there is no usable
		/// answer. Each call is one request; DispatchHandler runs on the calling thread.
		/// </summary>
		public void ProcessIO(string api, string data)
		{
			Interlocked.Increment(ref s_inFlight);
			try
			{
				string body = Send(api, data ?? string.Empty);
				Action<string> handler = DispatchHandler;
				if (handler != null)
				{
					handler(body);
				}
			}
			finally
			{
				Interlocked.Decrement(ref s_inFlight);
			}
		}

		static int s_inFlight;
		/// <summary>The requests being sent or answered now (on any thread).</summary>
		public static int InFlight
		{
			get { return Volatile.Read(ref s_inFlight); }
		}

		string Send(string api, string data)
		{
			ServiceRequestContext ctx = ReqContext;
			if (ctx == null)
			{
				return MakeFault(-1, "NetHttpClient has no request context");
			}

			string host = ServiceRequestContext.ConfiguredHost;
			if (string.IsNullOrEmpty(host))
			{
				host = ctx.Host;
			}
			if (string.IsNullOrEmpty(host))
			{
				return MakeFault(-1, "no server address is configured (" + ServiceRequestContext.HostEnvironmentVariable + ")");
			}

			string url = host.TrimEnd('/') + "/" + api;
			string sessionHeader;
			string secret;
			SessionKey.GetCurrentSession(out sessionHeader, out secret);
			int pad = NextPad(ctx.PadMin, ctx.PadMax);

			try
			{
				using (HttpRequestMessage request = BuildRequest(ctx, url, api, data, pad, sessionHeader))
				using (CancellationTokenSource timeout = new CancellationTokenSource())
				{
					if (ctx.Timeout > 0)
					{
						timeout.CancelAfter(ctx.Timeout);
					}

					using (HttpResponseMessage response = s_http.SendAsync(request, timeout.Token).GetAwaiter().GetResult())
					{
						string responseBody = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (ctx.LoggingAllRequests)
						{
							UnityEngine.Debug.Log(string.Format("[NetHttpClient] {0} {1} ({2} B) -> {3} ({4} B)", request.Method, url, data.Length, (int)response.StatusCode, responseBody.Length));
						}

						if (responseBody.Trim() == kUnknownAction)
						{
							return kUnknownAction;
						}
						if (!response.IsSuccessStatusCode)
						{
							return MakeFault(-(int)response.StatusCode, string.Format("{0} answered HTTP {1} {2}", api, (int)response.StatusCode, response.ReasonPhrase));
						}
						return responseBody;
					}
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is InvalidOperationException || e is System.IO.IOException)
			{
				if (ctx.LoggingAllRequests)
				{
					UnityEngine.Debug.LogWarning(string.Format("[NetHttpClient] {0} failed: {1}", url, e.Message));
				}
				string reason = e is OperationCanceledException ? "timed out" : e.Message;
				return MakeFault(-1, string.Format("the server could not be reached ({0}: {1})", api, reason));
			}
		}

		static HttpRequestMessage BuildRequest(ServiceRequestContext ctx, string url, string api, string data, int pad, string sessionHeader)
		{
			HttpRequestMessage request;
			if (ctx.Method == MethodType.GET)
			{
				request = new HttpRequestMessage(HttpMethod.Get, url + "?data=" + Uri.EscapeDataString(data));
			}
			else
			{
				request = new HttpRequestMessage(HttpMethod.Post, url);
				request.Content = new StringContent(data, Encoding.UTF8, "text/plain");
			}

			if (!string.IsNullOrEmpty(ctx.UserAgent))
			{
				request.Headers.TryAddWithoutValidation("User-Agent", ctx.UserAgent);
			}
			if (!string.IsNullOrEmpty(ctx.Authorization))
			{
				request.Headers.TryAddWithoutValidation("Authorization", ctx.Authorization);
			}
			request.Headers.TryAddWithoutValidation("X-CYRATIA-Version", ctx.Version.ToString());
			request.Headers.TryAddWithoutValidation("X-CYRATIA-Platform", ((int)ctx.PlatformType).ToString());
			request.Headers.TryAddWithoutValidation("X-CYRATIA-Market", ((int)ctx.MarketType).ToString());
			request.Headers.TryAddWithoutValidation("X-CYRATIA-Pad", pad.ToString());
			request.Headers.TryAddWithoutValidation("X-CYRATIA-Signature", Sign(ctx, api, pad, data));
			if (sessionHeader != null)
			{
				request.Headers.TryAddWithoutValidation("X-CYRATIA-Session", sessionHeader);
			}
			return request;
		}

		// HMAC-SHA256 (key HMacSecret) of API, pad, service secret and body, as lowercase hex.
		static string Sign(ServiceRequestContext ctx, string api, int pad, string data)
		{
			string message = api + "\n" + pad + "\n" + (ctx.SvcSecret ?? string.Empty) + "\n" + data;
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ctx.HMacSecret ?? string.Empty)))
			{
				byte[] digest = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
				StringBuilder hex = new StringBuilder(digest.Length * 2);
				for (int i = 0; i < digest.Length; i++)
				{
					hex.Append(digest[i].ToString("x2"));
				}
				return hex.ToString();
			}
		}

		static int NextPad(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			lock (s_randomLock)
			{
				long span = (long)max - min + 1;
				return (int)(min + (long)(s_random.NextDouble() * span));
			}
		}

		// A fault response of our own, encrypted like the server's answers so the client reads it
		// the same way.
		static string MakeFault(int code, string message)
		{
			string json = Telnolor.Helper.MiniJson.JSON.Serialize(new System.Collections.Generic.Dictionary<string, object>()
			{
				{ "Fault", new System.Collections.Generic.Dictionary<string, object>()
					{
						{ "HasError", true },
						{ "Code", code },
						{ "Message", message },
						{ "RedirectURL", string.Empty },
					}
				},
			});

			string sessionHeader;
			string secret;
			SessionKey.GetCurrentSession(out sessionHeader, out secret);
			return json.ToAESEncrypt(secret, kAesKeySize).EncodeBase64();
		}
	}
}
