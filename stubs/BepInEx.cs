// Stands in for BepInEx, the loader that loads the plug-in: its plug-in attribute and base class,
// the settings file BepInEx/config/<GUID>.cfg under the working folder, and a log to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		/// <summary>
		/// Version is dropped here, unlike BepInEx, whose attribute keeps it as a Version property.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
		}

		public string GUID { get; }

		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}

		protected ManualLogSource Logger { get; }

		public ConfigFile Config { get; }
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();

		private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

		/// <summary>
		/// This stub only reads the file and never creates or saves it, unlike BepInEx's
		/// ConfigFile, which writes new bindings back to the file.
		/// </summary>
		public ConfigFile(string configPath)
		{
			if (!File.Exists(configPath))
			{
				return;
			}
			string section = "";
			foreach (string raw in File.ReadAllLines(configPath))
			{
				string line = raw.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
				}
				else if (!line.StartsWith("#") && equals > 0)
				{
					fileValues[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
		}

		// Binding a setting again gives the entry already bound, as BepInEx does.
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			string name = section + "\n" + key;
			if (!entries.TryGetValue(name, out object entry))
			{
				T value = fileValues.TryGetValue(name, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
				entries[name] = entry = new ConfigEntry<T> { Value = value };
			}
			return (ConfigEntry<T>)entry;
		}
	}

	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogInfo(object data) => Console.WriteLine("[Info   :" + sourceName + "] " + data);
	}
}
