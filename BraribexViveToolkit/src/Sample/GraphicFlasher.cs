using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.Sample
{
	/// <summary>
	/// Is flasher for a Graphic component.
	/// </summary>
	public class GraphicFlasher : MonoBehaviour
	{
		/// <summary>
		/// The graphic.
		/// </summary>
		public Graphic graphic;
		/// <summary>
		/// The color of the base.
		/// </summary>
		public Color baseColor = Color.black;

		/// <summary>
		/// The color of the flash.
		/// </summary>
		public Color flashColor = Color.white;

		/// <summary>
		/// The duration of the fade in seconds.
		/// </summary>
		public float fadeDuration = 1f;

		/// <summary>
		/// The fade time.
		/// </summary>
		private float fadeTime;

		/// <summary>
		/// Flash this instance.
		/// </summary>
		public void Flash()
		{
			// Restarting at zero makes Update fade from flashColor back to baseColor over
			// fadeDuration seconds.
			fadeTime = 0;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			if (graphic != null)
			{
				graphic.color = baseColor;
			}

			// Starting at fadeDuration means nothing flashes until Flash is called.
			fadeTime = fadeDuration;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{
			// Durations of 0.01 seconds or less skip the fade and hold baseColor. Example:
			// fadeDuration 1 and fadeTime 0.25 give a colour a quarter of the way from flashColor
			// to baseColor.
			if (graphic != null && fadeDuration > 0.01f && fadeTime < fadeDuration)
			{
				graphic.color = Color.Lerp(flashColor, baseColor, fadeTime / fadeDuration);
				fadeTime += Time.deltaTime;
			}
			else if (graphic != null)
			{
				graphic.color = baseColor;
			}
		}

		/// <summary>
		/// Raises the validate event.
		/// </summary>
		private void OnValidate()
		{
			if (graphic != null)
			{
				graphic.color = baseColor;
			}
		}
	}
}
