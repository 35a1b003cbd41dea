/*
 * Exposes this MonoBehaviour's coroutine start and stop and its isActiveAndEnabled state through
 * IBaseBehaviour, each explicit member forwarding to Unity's own.
 */
using UnityEngine;

namespace Braribex.ViveToolkit
{
	public class BaseBehaviour : MonoBehaviour, IBaseBehaviour
	{
		Coroutine IBaseBehaviour.StartCoroutine(System.Collections.IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		void IBaseBehaviour.StopCoroutine(System.Collections.IEnumerator routine)
		{
			StopCoroutine(routine);
		}

		bool IBaseBehaviour.isActiveAndEnabled
		{
			get
			{
				return isActiveAndEnabled;
			}
		}
	}
}
