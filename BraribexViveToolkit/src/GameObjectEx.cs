/*
 * Extension methods that return a GameObject's MonoBehaviours implementing interface T, from the
 * object alone or together with its children. Each method throws SystemException when T is not an
 * interface. The single-result forms return the first match or null.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Braribex.ViveToolkit
{
	public static class GameObjectEx
	{
		public static T[] GetInterfaces<T>(this GameObject gObj)
		{
			if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");

			var mbs = gObj.GetComponents<MonoBehaviour>();

			// Matches interfaces listed by each component's runtime type, inherited ones included.
			// The cast through object lets the unconstrained T take the component.
			return mbs.Where(a => a.GetType().GetInterfaces().Any(k => k == typeof(T))).Select(a => (T)(object)a).ToArray();
		}

		public static T GetInterface<T>(this GameObject gObj)
		{
			if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");

			return gObj.GetInterfaces<T>().FirstOrDefault();
		}

		public static T GetInterfaceInChildren<T>(this GameObject gObj)
		{
			if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");

			return gObj.GetInterfacesInChildren<T>().FirstOrDefault();
		}

		public static T[] GetInterfacesInChildren<T>(this GameObject gObj)
		{
			if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");

			var mbs = gObj.GetComponentsInChildren<MonoBehaviour>();

			return mbs.Where(a => a.GetType().GetInterfaces().Any(k => k == typeof(T))).Select(a => (T)(object)a).ToArray();
		}
	}
}
