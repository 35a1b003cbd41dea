/*
 * Holds inspector-assigned references to one environment entry's toggle, thumbnail image, label
 * and localized label, and exposes them read-only so EnvironmentManager can fill in copies of a
 * prototype.
 */
using UnityEngine;
using UnityEngine.UI;
using Braribex.ViveToolkit.UI;

namespace Braribex.Luceo
{
	public class EnvironmentToggle: MonoBehaviour
	{
		[SerializeField]
		private Toggle _toggle;

		[SerializeField]
		private Image _thumbnail;

		[SerializeField]
		private Text _text;

		[SerializeField]
		private LocalizedText _localizedtext;

		public Toggle toggle
		{
			get
			{
				return _toggle;
			}
		}

		public Image thumbnail
		{
			get
			{
				return _thumbnail;
			}
		}

		public Text text
		{
			get
			{
				return _text;
			}
		}
		public LocalizedText localizedtext
		{
			get
			{
				return _localizedtext;
			}
		}

	}
}
