/*
 * In Awake, sets the snap scroll's starting screen to its child count. Then, on each physics tick,
 * it stores the rounded scroll position in lastPos, where -1 means no position has been seen yet.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class ScrollClicker : MonoBehaviour
{
	public ScrollSnapBase Scroll;
    public UnityEngine.UI.ScrollRect ScrollRect;

    protected int pos;
    public int lastPos = -1;

    void Awake()
    {
        Scroll = GetComponent<ScrollSnapBase>();
        ScrollRect = GetComponent<UnityEngine.UI.ScrollRect>();
        Scroll.StartingScreen = Scroll.ChildObjects.Length;
    }

    private void FixedUpdate()
    {
        pos = Mathf.RoundToInt(Scroll.ScrollPosition);
        if (lastPos != pos)
        {
            if (lastPos >= 0)
            {
            }
            lastPos = pos;
        }
    }
}
