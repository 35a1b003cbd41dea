/*
 * Gives a UI behaviour the same IBaseBehaviour forwarding as BaseBehaviour and tracks whether the
 * CanvasGroups around it allow interaction. Unity calls OnCanvasGroupChanged when a group changes,
 * and it recomputes the flag subclasses read through groupsAllowInteraction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit
{
	public class BaseUIBehaviour : UIBehaviour, IBaseBehaviour
	{
		/// <summary>
		/// Reused buffer that GetComponents refills at each transform, so the walk does not build a
		/// new list per level.
		/// </summary>
		private readonly List<CanvasGroup> canvasGroupCache = new List<CanvasGroup>();

		private bool _groupsAllowInteraction = true;
		protected bool groupsAllowInteraction
		{
			get
			{
				return _groupsAllowInteraction;
			}
			private set
			{
				_groupsAllowInteraction = value;
			}
		}

		protected override void OnCanvasGroupChanged()
		{
			bool groupAllowInteraction = true;

			// Walks from this transform toward the root. A non-interactable group or one with
			// ignoreParentGroups ends the walk after its level. Example: the parent has
			// interactable false, so the flag becomes false and the grandparent is not checked.
			for (Transform trans = transform; trans != null; trans = trans.parent)
			{
				trans.GetComponents<CanvasGroup>(canvasGroupCache);
				bool ignoreParentgroups = false;

				for (int i = 0; i < canvasGroupCache.Count; i++)
				{
					if (!canvasGroupCache[i].interactable)
					{
						groupAllowInteraction = false;
						ignoreParentgroups = true;
					}
					if (canvasGroupCache[i].ignoreParentGroups)
						ignoreParentgroups = true;
				}
				if (ignoreParentgroups)
					break;
			}
			if (groupAllowInteraction != groupsAllowInteraction)
			{
				groupsAllowInteraction = groupAllowInteraction;
			}
		}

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
