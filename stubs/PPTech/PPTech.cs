// Replacement for the studio framework's platform utilities and localization (code of the
// studio's that can't be had).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PPTech
{
	public static class PlatformUtilities
	{
		/// <summary>
		/// The local save folder.
		/// </summary>
		public static string saveDataDirectory
		{
			get { return Application.persistentDataPath; }
		}
	}

	public static class Localization
	{
		private static Dictionary<string, string> messages;

		/// <summary>
		/// Reads the game's message table, Data/Messages.json beside the program; an unknown key
		/// comes back as itself.
		/// </summary>
		public static string GetMessage(string key)
		{
			if (messages == null)
			{
				var path = Path.Combine(AppContext.BaseDirectory, "Data", "Messages.json");
				messages = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(path));
			}
			string message;
			return messages.TryGetValue(key, out message) ? message : key;
		}
	}
}
