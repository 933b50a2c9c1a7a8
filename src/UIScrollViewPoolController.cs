/*
 * Holds shared counters and a busy flag that every linked pool item reads and updates while
 * scrolling.
 */
using UnityEngine;

public class UIScrollViewPoolController : MonoBehaviour
{
	public int numVisible = 8;

	public UIScrollView scrollView;
	public int minVisibleIndex;
	public int dataItemsCount;
	public bool checking = false;
}
