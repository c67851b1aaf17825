using System;
using Telnolor.Engine.Configurations;

namespace CYRATIA.Managed.Network
{
	/// <summary>
	/// The settings that every NetHttpClient request of one client shares: where the server is,
	/// how to call it and what to tell it about the client (the headers are listed in
	/// NetHttpClient.cs). The client makes one after its first connect and hands it to each
	/// NetHttpClient it makes.
	/// </summary>
	public class ServiceRequestContext
	{
		/// <summary>The environment variable that names the server ("http://127.0.0.1:PORT/API").</summary>
		public const string HostEnvironmentVariable = "CYRATIA_API_HOST";
		/// <summary>The Game.ini section (and key "Host") read when the variable is not set.</summary>
		public const string HostConfigSection = "CYRATIA.Managed.Network.ServiceRequestContext";

		static readonly object s_hostLock = new object();
		static bool s_bHostResolved;
		static string s_configuredHost;

		/// <summary>
		/// The server address that the settings give: the environment variable CYRATIA_API_HOST if
		/// it is set, else Host= in [CYRATIA.Managed.Network.ServiceRequestContext] of
		/// Resources/Config/Game.ini, else empty. It is read once; NetHttpClient sends every
		/// request there, whatever Host a context names. The first read must be on the main thread
		/// (it may read the settings file); making a ServiceRequestContext does that read.
		/// </summary>
		public static string ConfiguredHost
		{
			get
			{
				lock (s_hostLock)
				{
					if (!s_bHostResolved)
					{
						string host = Environment.GetEnvironmentVariable(HostEnvironmentVariable);
						if (string.IsNullOrEmpty(host))
						{
							host = NxConfigureFileManager.instance.GetConfig<string>("Game", HostConfigSection, "Host", string.Empty);
						}
						s_configuredHost = host == null ? string.Empty : host.Trim();
						s_bHostResolved = true;
					}
					return s_configuredHost;
				}
			}
		}

		public ServiceRequestContext()
		{
			// Resolves the configured host on the thread that makes the context (the main thread).
			Host = ConfiguredHost;
		}

		public PlatformType	PlatformType { get; set; }
		/// <summary>The server's base address; each API is a path below it ({Host}/{API}).</summary>
		public string		Host { get; set; }
		public MethodType	Method { get; set; }
		public string		UserAgent { get; set; }
		public string		Authorization { get; set; }
		/// <summary>Milliseconds a request may take before it fails with a fault (Code -1).</summary>
		public int			Timeout { get; set; }
		/// <summary>The range of the random number sent in X-CYRATIA-Pad (and signed) with each request.</summary>
		public int			PadMin { get; set; }
		public int			PadMax { get; set; }
		/// <summary>The key of the request signature (X-CYRATIA-Signature).</summary>
		public string		HMacSecret { get; set; }
		public MarketType	MarketType { get; set; }
		/// <summary>The service's secret, signed into every request with its body.</summary>
		public string		SvcSecret { get; set; }
		/// <summary>The protocol version, sent in X-CYRATIA-Version.</summary>
		public int			Version { get; set; }
		/// <summary>Writes each request and its outcome to the log.</summary>
		public bool			LoggingAllRequests { get; set; }
	}
}
