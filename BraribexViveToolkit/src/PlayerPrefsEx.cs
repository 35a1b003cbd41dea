using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// String arrays kept in one PlayerPrefs string as JSON, so any text round-trips.
	/// </summary>
	public static class PlayerPrefsEx
	{
		[Serializable]
		private class StringArray
		{
			public string[] items;
		}

		/// <summary>
		/// The array stored under key, or null when the key is absent.
		/// </summary>
		public static string[] GetStringArray(string key)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				return null;
			}
			return JsonUtility.FromJson<StringArray>(PlayerPrefs.GetString(key)).items;
		}

		public static void SetStringArray(string key, IEnumerable<string> list)
		{
			PlayerPrefs.SetString(key, JsonUtility.ToJson(new StringArray { items = list.ToArray() }));
		}
	}
}
