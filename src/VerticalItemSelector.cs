/*
 * Scrolls a ScrollRect's content so that a chosen child item lines up with the content's own
 * position, either smoothly or at once. ChangePos takes a first interpolation step. If that step
 * is accepted, it sets a flag that makes Update keep easing toward the target and then raise
 * OnChangePosEndEvent. ChangePosImmediately waits briefly and then snaps to the target.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VerticalItemSelector : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public RectTransform ContentPanel;
    protected RectTransform ChangeViewItem;
    protected bool IsChangingViewItem;

    public float SelectorSpeed = 5;
    public int ManualChangePosIndex = 0;

    [ContextMenu("Change Pos")]
    private void ManualChangePosButton()
    {
        ChangePos(ManualChangePosIndex);
    }

    [ContextMenu("Change Pos Immediately")]
    private void ManualChangePosImmediatelyButton()
    {
        ChangePosImmediately(ManualChangePosIndex);
    }

    /// <summary>
    /// An index outside the content's children gives null, and both scroll methods then do nothing.
    /// </summary>
    protected Transform GetItem(int index)
    {
        if (index < 0 || index >= ContentPanel.childCount)
        {
            return null;
        }

        return ContentPanel.GetChild(index);
    }

    /// <summary>
    /// Starts with a no-op handler, so Update raises it without a null check.
    /// </summary>
    public event System.Action OnChangePosEndEvent = () => { };

    public void ChangePos(int SelectIndexItem)
    {
        Transform item = GetItem(SelectIndexItem);
        ChangeViewItem = item != null ? item.GetComponent<RectTransform>() : null;
        if (ChangeViewItem == null)
        {
            return;
        }

        // The target anchored position is the content's position minus the item's, both taken in
        // the scroll rect's local space.
        Vector2 PosTarget = ScrollRect.transform.InverseTransformPoint(ContentPanel.position) - ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position);
        Vector2 PosCurrent = ContentPanel.anchoredPosition;


        float verticalNormalizedPosition = ScrollRect.verticalNormalizedPosition;
        // Each step covers deltaTime × SelectorSpeed of the remaining gap. At 60 fps and speed 5
        // that is about 8% per frame, which eases toward the target and slows near it.
        ContentPanel.anchoredPosition = Vector2.Lerp(
            ContentPanel.anchoredPosition, 
            PosTarget, 
            Time.deltaTime * SelectorSpeed);



        // If the step pushed the normalized position below 0.01 or above 0.99, further toward that
        // end, the content is already at its edge, so the step is undone and no movement starts.
        if ((ScrollRect.verticalNormalizedPosition < 0.01 && ScrollRect.verticalNormalizedPosition < verticalNormalizedPosition) ||
            (ScrollRect.verticalNormalizedPosition > 0.99 && ScrollRect.verticalNormalizedPosition > verticalNormalizedPosition))
        {
            ContentPanel.anchoredPosition = PosCurrent;
        }
        else
        {
            IsChangingViewItem = true;
        }
    }

    public void ChangePosImmediately(int SelectIndexItem)
    {
        StartCoroutine(DoChangePosImmediately(SelectIndexItem));
    }

    IEnumerator DoChangePosImmediately(int SelectIndexItem)
    {
        // The short wait and the forced canvas update let layout settle, so the item's position is
        // current before the snap.
        yield return new WaitForSeconds(0.05f);
        Canvas.ForceUpdateCanvases();

        
        Transform item = GetItem(SelectIndexItem);
        if (item != null)
        {
            ChangeViewItem = item.GetComponent<RectTransform>();
            ContentPanel.anchoredPosition = ScrollRect.transform.InverseTransformPoint(ContentPanel.position) - ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position);
        }
    }

    void Update()
    {
        if (IsChangingViewItem)
        {
            Vector2 PosTarget = ScrollRect.transform.InverseTransformPoint(ContentPanel.position) - ScrollRect.transform.InverseTransformPoint(ChangeViewItem.position);

            float Distance = Mathf.Abs((ContentPanel.anchoredPosition - PosTarget).magnitude);
            // Movement ends once the content is within one unit of the target, or when the
            // normalized position leaves the range -0.01 to 1.01.
            if (Distance > 1 && 
                ScrollRect.verticalNormalizedPosition >= -0.01 && ScrollRect.verticalNormalizedPosition <= 1.01)
            {
                ContentPanel.anchoredPosition = Vector2.Lerp(
                    ContentPanel.anchoredPosition,
                    PosTarget, 
                    Time.deltaTime * SelectorSpeed);
            }
            else
            {
                OnChangePosEndEvent();
                IsChangingViewItem = false;
            }
        }
    }

}
