using UnityEngine;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// A sprite over one eye of a stereo texture: the top, bottom, left or right half as the format
	/// says, the whole texture for mono or an unknown format.
	/// </summary>
	public class StereoSprite
	{
		private const float PixelsPerUnit = 100f;

		private Sprite _sprite;
		public Sprite sprite
		{
			get { return _sprite; }
		}

		/// <summary>
		/// Null for a null texture. A downsampled texture has half the pixels per side of its
		/// source, so its sprite takes half the pixels per unit and keeps the source's size.
		/// </summary>
		public static StereoSprite Create(Texture2D texture, StereoFormat format, bool downsampled)
		{
			if (texture == null)
			{
				return null;
			}

			float w = texture.width, h = texture.height;
			Rect rect;
			switch (format)
			{
				case StereoFormat.TopBottom: rect = new Rect(0, h / 2, w, h / 2); break;
				case StereoFormat.BottomTop: rect = new Rect(0, 0, w, h / 2); break;
				case StereoFormat.LeftRight: rect = new Rect(0, 0, w / 2, h); break;
				case StereoFormat.RightLeft: rect = new Rect(w / 2, 0, w / 2, h); break;
				default: rect = new Rect(0, 0, w, h); break;
			}

			var stereoSprite = new StereoSprite();
			stereoSprite._sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), downsampled ? PixelsPerUnit / 2 : PixelsPerUnit);
			return stereoSprite;
		}
	}
}
