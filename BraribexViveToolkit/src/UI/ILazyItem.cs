/*
 * A lazy list row: Init binds an index and data object; callbacks report clicks and removal;
 * sibling methods reorder it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
  public interface ILazyItem : LazyList.IItem
  {
    int index { get; }
    bool selected { get; set; }
    bool active { get; set; }
    bool visible { get; set; }

    void Init(int index, object data);
    void SetAsFirstSibling();
    void SetAsLastSibling();
    void SetClickCallback(Action callback);
    void SetRemoveCallback(Action callback);
  }
}
