/*
 * Activates the one of four stage objects that matches the stage property and deactivates the
 * rest, skipping any that are unassigned. Before the first set, stage reads 0 and nothing is
 * toggled.
 */
using UnityEngine;

public class RaceTutorial : MonoBehaviour
{
    public GameObject stage1;
    public GameObject stage2;
    public GameObject stage3;
    public GameObject stage4;

    private int mStageIndex;
    public int stage
    {
        get
        {
            return mStageIndex;
        }
        set
        {
            mStageIndex = value;

            // Out-of-range values are clamped, so setting 0 shows stage1 and setting 7 shows
            // stage4.
            if (mStageIndex < 1)
            {
                mStageIndex = 1;
            }
            else if (mStageIndex > 4)
            {
                mStageIndex = 4;
            }

            if (stage1 != null)
                stage1.SetActive(mStageIndex == 1);
            if (stage2 != null)
                stage2.SetActive(mStageIndex == 2);
            if (stage3 != null)
                stage3.SetActive(mStageIndex == 3);
            if (stage4 != null)
                stage4.SetActive(mStageIndex == 4);
        }
    }
}
