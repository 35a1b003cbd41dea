/*
 * Turns this object with the mouse and moves it with keys, all in LateUpdate. The toggle key is
 * read before the active check, so it can also switch the controller back on. axes picks yaw and
 * pitch, yaw only, or pitch only. Movement follows the object's own axes, scaled by moveSpeed and
 * frame time.
 */
using UnityEngine;

namespace Braribex.ViveToolkit
{
	[DisallowMultipleComponent]
	public class FpsCamController : BaseBehaviour
	{
		public enum RotationAxes
		{
			MouseXAndY = 0,
			MouseX = 1,
			MouseY = 2
		}

		[Header("Settings")]
		public bool active = true;

		public float moveSpeed = 10f;

		public RotationAxes axes = RotationAxes.MouseXAndY;
		public Vector2 sensitivity = new Vector2(10f, 10f);

		public Vector2 yRange = new Vector2(-60, 60);

		/// <summary>
		/// Accumulated pitch in degrees, clamped to yRange and written as the negated x euler
		/// angle. Yaw is read back from the transform each frame instead.
		/// </summary>
		private float rotationY = 0f;

		[Header("Button Binding")]
		[InputAxis]
		public string mouseX = "Mouse X";
		[InputAxis]
		public string mouseY = "Mouse Y";
		[InputAxis]
		public string horizontalAxis = "Horizontal";
		[InputAxis]
		public string verticallAxis = "Vertical";

		public string up = "e";
		public string down = "q";
		public string toggleActive = "z";

		private void LateUpdate()
		{
			if (UnityEngine.Input.GetKeyDown(toggleActive))
			{
				active = !active;
			}

			if (!active)
			{
				return;
			}

			if (axes == RotationAxes.MouseXAndY)
			{
				float rotationX = transform.localEulerAngles.y + UnityEngine.Input.GetAxis(mouseX) * sensitivity.x;

				rotationY += UnityEngine.Input.GetAxis(mouseY) * sensitivity.y;
				rotationY = Mathf.Clamp(rotationY, yRange.x, yRange.y);

				transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
			}
			else if (axes == RotationAxes.MouseX)
			{
				transform.Rotate(0, UnityEngine.Input.GetAxis(mouseX) * sensitivity.x, 0);
			}
			else
			{
				rotationY += UnityEngine.Input.GetAxis(mouseY) * sensitivity.y;
				rotationY = Mathf.Clamp(rotationY, yRange.x, yRange.y);

				transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
			}

			float v = UnityEngine.Input.GetAxis(verticallAxis);
			float h = UnityEngine.Input.GetAxis(horizontalAxis);
			// Net vertical input: +1 for up, -1 for down, 0 when both or neither key is held.
			float down_up = 0;

			if (UnityEngine.Input.GetKey(up))
			{
				down_up++;
			}
			if (UnityEngine.Input.GetKey(down))
			{
				down_up--;
			}

			transform.localPosition += transform.forward * v * moveSpeed * Time.deltaTime;
			transform.localPosition += transform.right * h * moveSpeed * Time.deltaTime;
			transform.localPosition += transform.up * down_up * moveSpeed * Time.deltaTime;
		}
	}
}
