/*
 * A list view that creates and destroys items per entry, exposes layout parameters and can flag
 * its layout for rebuilding.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Braribex.ViveToolkit.UI
{
  public interface ILazyListView : IBaseBehaviour
  {
    LazyListView.LayoutParams layoutParams { get; }

    ILazyItem InstantiateItem(int index, object entry);
    void DestroyItem(ILazyItem item);
    void MarkLayoutForRebuild();
  }
}
