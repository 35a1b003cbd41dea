/*
 * Lets non-MonoBehaviour code start and stop coroutines and check whether its host is active and
 * enabled.
 */
using System.Collections;
using UnityEngine.Rendering;
using Coroutine = UnityEngine.Coroutine;

namespace Braribex.ViveToolkit
{
  public interface IBaseBehaviour
  {
    Coroutine StartCoroutine(IEnumerator routine);
    void StopCoroutine(IEnumerator routine);
    bool isActiveAndEnabled { get; }
  }
}
