using UnityEngine;
using UnityEngine.Events;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// Keyboard trigger.
	/// </summary>
	public class KeyboardTrigger : MonoBehaviour
	{
		/// <summary>
		/// The key.
		/// </summary>
		public string key;

		/// <summary>
		/// The on key down event.
		/// </summary>
		public UnityEvent onKeyDown;

		/// <summary>
		/// The on key press event.
		/// </summary>
		public UnityEvent onKeyPress;

		/// <summary>
		/// The on key up event.
		/// </summary>
		public UnityEvent onKeyUp;

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{
			if (onKeyDown != null)
			{
				// Down, held and up are tested separately, so in the frame the key goes down both
				// onKeyDown and onKeyPress fire. Input.GetKeyDown throws ArgumentException for an
				// unknown key name.
				if (UnityEngine.Input.GetKeyDown(key))
				{
					onKeyDown.Invoke();
				}
			}

			if (onKeyPress != null)
			{
				if (UnityEngine.Input.GetKey(key))
				{
					onKeyPress.Invoke();
				}
			}

			if (onKeyUp != null)
			{
				if (UnityEngine.Input.GetKeyUp(key))
				{
					onKeyUp.Invoke();
				}
			}
		}
	}
}
