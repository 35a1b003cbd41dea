using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// Texts of the current language by id, read from StreamingAssets/Locale/&lt;language&gt;.json,
	/// e.g. {"texts": [{"id": "mute", "text": "Mute"}]}. A missing file or id gives the caller's
	/// fallback.
	/// </summary>
	public static class Locale
	{
		[Serializable]
		private class Entry
		{
			public string id;
			public string text;
		}

		[Serializable]
		private class Table
		{
			public Entry[] texts;
		}

		private static SystemLanguage _language = Application.systemLanguage;
		private static Dictionary<string, string> _texts;

		/// <summary>
		/// Raised after the language changed and its table was loaded.
		/// </summary>
		public static event Action languageChanged;

		/// <summary>
		/// Starts at the system language; a new language's table is read on its first use.
		/// </summary>
		public static SystemLanguage language
		{
			get
			{
				return _language;
			}
			set
			{
				if (_language != value)
				{
					_language = value;
					_texts = null;
					if (languageChanged != null)
					{
						languageChanged();
					}
				}
			}
		}

		private static Dictionary<string, string> texts
		{
			get
			{
				if (_texts == null)
				{
					_texts = new Dictionary<string, string>();
					string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Locale"), _language + ".json");
					if (File.Exists(path))
					{
						foreach (var entry in JsonUtility.FromJson<Table>(File.ReadAllText(path)).texts)
						{
							_texts[entry.id] = entry.text;
						}
					}
				}
				return _texts;
			}
		}

		/// <summary>
		/// The current language's text for id, or fallback when it has none.
		/// </summary>
		public static string GetText(string id, string fallback)
		{
			string text;
			return id != null && texts.TryGetValue(id, out text) ? text : fallback;
		}
	}
}
