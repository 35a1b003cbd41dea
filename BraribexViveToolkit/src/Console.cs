/*
 * Shows recent log lines in the Text on this object. The last Console to run Awake becomes the
 * static instance. Log and Clear do nothing until one exists, and the line buffer is static.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit
{
	[RequireComponent(typeof(Text))]
	public class Console : MonoBehaviour
	{
		public int maximumLines = 10;

		private static Console instance;

		private static List<string> texts = new List<string>();

		private Text _textField;
		private Text textField
		{
			get
			{
				if (_textField == null)
				{
					_textField = GetComponent<Text>();
				}

				return _textField;
			}
		}

		public static void Log(string text)
		{
			if (instance != null)
			{
				texts.Add(text);

				// Drops the oldest lines until at most maximumLines remain; with 10, an eleventh
				// Log removes the first line.
				while (texts.Count > instance.maximumLines)
				{
					texts.RemoveAt(0);
				}

				instance.textField.text = string.Join("\n", texts.ToArray());
			}
		}

		public static void Clear()
		{
			if (instance != null)
			{
				texts.Clear();
				instance.textField.text = String.Empty;
			}
		}

		private void Awake()
		{
			instance = this;

			Log("[Console initialized]");
		}
	}
}
