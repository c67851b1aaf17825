using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Helper;

namespace Telnolor.Engine.Configurations
{
	/// <summary>
	/// Reads the settings files and hands their values out. A file is named by its kind ("Engine",
	/// "Game", ...) and ships as the text asset Resources/Config/&lt;kind&gt; (Config/Engine.ini);
	/// its ini form is described at NxConfigureFile. A file is read once, the first time it is
	/// asked for; a missing file is an empty one, so every caller then gets its default.
	/// GetConfig reads one entry; SetConfigure fills the [NxConfig] fields of an object from the
	/// sections named after its class and each base class.
	/// </summary>
	public class NxConfigureFileManager : NxSingleton<NxConfigureFileManager>
	{
		/// <summary>The Resources folder that holds the settings files.</summary>
		public const string ConfigureFolder = "Config";

		/// <summary>The files that SetConfigure always searches, in this order.</summary>
		static readonly string[] kDefaultConfigureFiles = { "Engine", "Game" };

		const BindingFlags kFieldFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly Dictionary<string, NxConfigureFile> _ConfigureFiles = new Dictionary<string, NxConfigureFile>(StringComparer.OrdinalIgnoreCase);
		readonly List<NxConfigureFile> _ConfigureFileOrder = new List<NxConfigureFile>();

		// The settings file of that kind, read on first use; never null (a missing file is empty).
		NxConfigureFile GetConfigureFile(string configName)
		{
			if (string.IsNullOrEmpty(configName))
				configName = kDefaultConfigureFiles[0];

			NxConfigureFile file;
			if (_ConfigureFiles.TryGetValue(configName, out file))
				return file;

			file = new NxConfigureFile(configName);
			TextAsset asset = Resources.Load(ConfigureFolder + "/" + configName, typeof(TextAsset)) as TextAsset;
			if (asset != null)
				file.Parse(asset.text);

			_ConfigureFiles.Add(configName, file);
			_ConfigureFileOrder.Add(file);
			return file;
		}

		/// <summary>
		/// The value of key in [section] of the file configName, converted to T; defaultValue when
		/// the entry is absent or does not convert (the latter is logged).
		/// e.g. GetConfig&lt;float&gt;("Game", "Telnolor.HiddenHeart.Networks.HHPlayerSetting", "DefaultVolumeBGM", 0.56f).
		/// </summary>
		public T GetConfig<T>(string configName, string section, string key, T defaultValue)
		{
			List<string> values = GetConfigureFile(configName).GetValues(section, key);
			if (values == null)
				return defaultValue;

			object value;
			if (NxConfigValueConverter.TryConvert(values, typeof(T), out value) && (value is T || (value == null && !typeof(T).IsValueType)))
				return (T)value;

			Debug.LogWarning(string.Format("Config {0} [{1}] {2}: '{3}' is not a {4}; the default is used.", configName, section, key, string.Join(",", values.ToArray()), typeof(T).Name));
			return defaultValue;
		}

		/// <summary>
		/// Sets the [NxConfig] fields of instance (the static ones too) from the settings files.
		/// The sections are named after the full names of type and its base classes; they are
		/// applied from the top base class down to type, so a subclass's entry overrides its base's
		/// for the same field. A section sets only the fields that its class has (declared or
		/// inherited). Fields without an entry keep their value. The boxed instance is changed in
		/// place, so a struct comes back changed through the ref.
		/// </summary>
		public void SetConfigure(Type type, ref object instance)
		{
			if (type == null && instance != null)
				type = instance.GetType();
			if (type == null)
				return;

			for (int i = 0; i < kDefaultConfigureFiles.Length; ++i)
				GetConfigureFile(kDefaultConfigureFiles[i]);

			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				chain.Insert(0, t);

			// Field names, base first, so that a field a subclass redeclares wins.
			Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < chain.Count; ++i)
			{
				FieldInfo[] declared = chain[i].GetFields(kFieldFlags);
				for (int f = 0; f < declared.Length; ++f)
				{
					if (declared[f].IsDefined(typeof(NxConfigAttribute), true) && !declared[f].IsLiteral && !declared[f].IsInitOnly)
						fields[declared[f].Name] = declared[f];
				}
			}
			if (fields.Count == 0)
				return;

			for (int i = 0; i < chain.Count; ++i)
			{
				Type sectionType = chain[i];
				string section = GetSectionName(sectionType);
				for (int n = 0; n < _ConfigureFileOrder.Count; ++n)
				{
					NxConfigureFile file = _ConfigureFileOrder[n];
					if (!file.HasSection(section))
						continue;

					foreach (string key in file.GetKeys(section))
					{
						FieldInfo field;
						if (!fields.TryGetValue(key, out field) || !field.DeclaringType.IsAssignableFrom(sectionType))
							continue;
						if (!field.IsStatic && instance == null)
							continue;

						List<string> values = file.GetValues(section, key);
						object value;
						if (NxConfigValueConverter.TryConvert(values, field.FieldType, out value))
							field.SetValue(field.IsStatic ? null : instance, value);
						else
							Debug.LogWarning(string.Format("Config {0} [{1}] {2}: '{3}' is not a {4}; the field keeps its value.", file.Name, section, key, string.Join(",", values.ToArray()), field.FieldType.Name));
					}
				}
			}
		}

		// Nested classes are written with '.' in the files ("Outer.Inner"), as in the code.
		static string GetSectionName(Type type)
		{
			string name = type.FullName ?? type.Name;
			return name.Replace('+', '.');
		}
	}
}
