// Stand-in for Unity's UnityEngine.SystemInfo: the facts of this machine, where the runtime knows them.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
		/// <summary>
		/// The model, memory and graphics values here are fixed, unlike Unity, which reports the
		/// actual device.
		/// </summary>
		public static string deviceModel { get { return "StandIn"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "none"; } }
		public static string graphicsDeviceVersion { get { return "none"; } }
		public static int graphicsShaderLevel { get { return 0; } }
	}
}
