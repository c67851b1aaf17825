// Stand-in for Unity's UnityEngine.Resources: assets by path from what the start registers (prefabs) and
// from the shipped data in <dataPath>/Resources (text assets); missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();

		/// <summary>Registers an asset (a prefab built by the start) under its Resources path.</summary>
		public static void Register(string path, Object asset) { s_registered[path] = asset; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (s_registered.TryGetValue(path, out Object registered))
				return systemTypeInstance.IsInstanceOfType(registered) ? registered : null;
			string file = FindFile(path);
			if (file != null && (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset)))
				return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
			if (Placeholder.IsArt(systemTypeInstance))
				return Placeholder.Make(systemTypeInstance, Path.GetFileName(path));
			return null;
		}

		static string FindFile(string path)
		{
			string folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(folder)) return null;
			foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
				if (!file.EndsWith(".meta")) return file;
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	/// <summary>Missing art: a blank asset of the asked type, named after its path.</summary>
	internal static class Placeholder
	{
		static readonly Type[] s_art = { typeof(Texture), typeof(Sprite), typeof(Material), typeof(AudioClip), typeof(Font), typeof(Shader), typeof(Mesh) };

		public static bool IsArt(Type type)
		{
			foreach (Type art in s_art)
				if (art.IsAssignableFrom(type)) return true;
			return false;
		}
		public static Object Make(Type type, string name)
		{
			Type concrete = type == typeof(Texture) ? typeof(Texture2D) : type;
			var asset = (Object)Activator.CreateInstance(concrete, true);
			asset.name = name;
			return asset;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text
		{
			get
			{
				string s = System.Text.Encoding.UTF8.GetString(m_bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
	}
}
