/*
 * Declares concrete serializable UnityEvent subclasses for bool, int, float and string payloads,
 * since the inspector cannot serialize the generic UnityEvent<T> itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit
{
	[Serializable]
	public class UnityBoolEvent : UnityEvent<bool> { }

	[Serializable]
	public class UnityIntEvent : UnityEvent<int> { }

	[Serializable]
	public class UnityFloatEvent : UnityEvent<float> { }

	[Serializable]
	public class UnityStringEvent : UnityEvent<string> { }
}
