/*
 * Declares two property attributes: a marker for string fields holding input axis names, and one
 * that stores a name string for a field.
 */
using UnityEngine;
using UnityEngine.Events;
using Braribex.ViveToolkit;

namespace Braribex.ViveToolkit
{
	public class InputAxisAttribute : PropertyAttribute
	{

	}

	public class InspectorNameAttribute : PropertyAttribute
	{
		public string name;

		public InspectorNameAttribute(string name)
		{
			this.name = name;
		}
	}
}
