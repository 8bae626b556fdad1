/*
 * Scrolls a ScrollRect's content panel sideways so a chosen child item is brought into view.
 * ChangePos takes one eased step at once and, unless that step pushes the scroll position further
 * past either end, sets a flag. Update then keeps easing each frame until under one unit remains
 * or the scroll position leaves its range, and raises OnChangePosEndEvent. ChangePosImmediately
 * instead waits briefly, forces a layout pass and jumps straight to the target. Both share
 * ChangeViewItem as the item being chased.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HorizontalItemSelector : MonoBehaviour {
    public ScrollRect ScrollRect;
    public RectTransform ContentPanel;
    public int ManualChangePosIndex;
    public float SelectorSpeed = 5f;

    /// <summary>
    /// Starts with an empty delegate so Update can invoke it without a null check.
    /// </summary>
    public event System.Action OnChangePosEndEvent = delegate { };
    protected RectTransform ChangeViewItem;

    protected bool IsChangingViewItem;

    [ContextMenu("Change Pos")]
    void ManualChangePosButton() {
        ChangePos(ManualChangePosIndex);
    }

    [ContextMenu("Change Pos Immediately")]
    void ManualChangePosImmediatelyButton() {
        ChangePosImmediately(ManualChangePosIndex);
    }

    /// <summary>
    /// Returns null instead of throwing for an index outside 0 to child count minus one, and
    /// callers then do nothing.
    /// </summary>
    protected Transform GetItem(int index) {
        if (index < 0 || index >= ContentPanel.GetChildCount()) {
            return null;
        }
        return ContentPanel.GetChild(index);
    }

    public void ChangePos(int SelectIndexItem) {
        var selectedItem = GetItem(SelectIndexItem);
        ChangeViewItem = selectedItem != null ? selectedItem.GetComponent<RectTransform>() : null;
        if (ChangeViewItem == null) {
            return;
        }
        // Panel position minus item position, both in the scroll view's local space; used as the
        // anchored position the panel eases toward.
        var twoItemsDiff = 
            ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
            -
            ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position)
        ;

        // Saved so the trial step below can be undone.
        var savedAnchoredPos = ContentPanel.anchoredPosition;
        var savedHorizontalPos = ScrollRect.horizontalNormalizedPosition;

        // The Lerp factor is deltaTime times SelectorSpeed: 0.016 * 5 = 0.08, so this step covers
        // 8% of the remaining way.
        ContentPanel.anchoredPosition = Vector2.Lerp(
            ContentPanel.anchoredPosition,   // current pos
            twoItemsDiff,                    // travel vector
            Time.deltaTime * SelectorSpeed   // speed
        );

        // The step is rolled back if it leaves the normalized position below 0.01 and lower than
        // before, or above 0.99 and higher than before; the move then never starts and no end
        // event fires.
        if (
            ScrollRect.horizontalNormalizedPosition < 0.01 &&
            ScrollRect.horizontalNormalizedPosition < savedHorizontalPos ||
            ScrollRect.horizontalNormalizedPosition > 0.99 &&
            ScrollRect.horizontalNormalizedPosition > savedHorizontalPos
        ) {
            ContentPanel.anchoredPosition = savedAnchoredPos;
            return;
        }

        IsChangingViewItem = true;
    }

    public void ChangePosImmediately(int SelectIndexItem) {
        StartCoroutine(DoChangePosImmediately(SelectIndexItem));
    }

    IEnumerator DoChangePosImmediately(int SelectIndexItem) {
        // The short wait and forced canvas update let layout settle, so child positions are
        // current when read.
        yield return new WaitForSeconds(0.05f);
        Canvas.ForceUpdateCanvases();

        var item = GetItem(SelectIndexItem);
        if (item != null) {
            ChangeViewItem = item.GetComponent<RectTransform>();
            // Applies the whole offset in one step; an out-of-range index does nothing and no end
            // event is raised.
            ContentPanel.anchoredPosition = ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
                - ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position);
        }
    }

    void Update() {
        if (IsChangingViewItem) {
            // Recomputed each frame because the item's position changes as the panel moves.
            var twoItemsDiff = ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
            - ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position);

            float distance = Mathf.Abs((ContentPanel.anchoredPosition - (Vector2)twoItemsDiff).magnitude);

            // Easing goes on while more than one unit remains and the normalized position stays
            // within 0.01 of the 0 to 1 range.
            if (
                distance > 1f &&
                ScrollRect.horizontalNormalizedPosition >= -0.01 &&
                ScrollRect.horizontalNormalizedPosition <= 1.01
            ) {

                // Same proportional step as ChangePos, but with a fixed factor of 5 instead of
                // SelectorSpeed.
                ContentPanel.anchoredPosition = Vector2.Lerp(
                    ContentPanel.anchoredPosition,   // current pos
                    twoItemsDiff,                    // travel vector
                    Time.deltaTime * 5f              // speed
                );            
            } else {
                // Fires once per move; Update then idles until ChangePos starts another.
                OnChangePosEndEvent();
                IsChangingViewItem = false;
            }
        }
    }

}
