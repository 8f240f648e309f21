// Stand-in for UnityEngine.SystemInfo (Unity engine): an Android phone; the device id is kept in the data folder.
using System;
using System.IO;

namespace UnityEngine {
	public static class SystemInfo {
		public static string deviceUniqueIdentifier {
			get {
				// Unlike Unity, which takes the id from the device, the id is read from
				// device-id.txt in persistentDataPath and written there on first use.
				string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
				try {
					if (File.Exists(file)) return File.ReadAllText(file).Trim();
					// Made from the folder's path, so that runs repeat exactly.
					byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(Application.persistentDataPath)));
					string id = Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
					Directory.CreateDirectory(Application.persistentDataPath);
					File.WriteAllText(file, id);
					return id;
				} catch (IOException) {
					return "0123456789abcdef0123456789abcdef";
				}
			}
		}
		/// <summary>
		/// These return fixed values whatever the machine, where Unity reports the real device.
		/// </summary>
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string deviceName { get { return "standin"; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
		public static string processorType { get { return "ARMv7"; } }
		public static int processorCount { get { return 4; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "StandIn GPU"; } }
		public static string graphicsDeviceVendor { get { return "StandIn"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int maxTextureSize { get { return 4096; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsAccelerometer { get { return true; } }
		public static bool supportsVibration { get { return true; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsShadows { get { return false; } }
		public static int supportedRenderTargetCount { get { return 1; } }
	}

}
