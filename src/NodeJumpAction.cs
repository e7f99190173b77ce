using UnityEngine;

/// <summary>
/// Moves the object along an offset over a fixed number of physics steps, rising for the first half
/// and falling for the second, then snaps to the end point.
/// </summary>
public class NodeJumpAction : MonoBehaviour
{

    private System.Action nodeFinishJump;

    private Vector2 nodeEachLength = new Vector2(0.0f, 0.0f);
    private Vector2 nodeEndPoint = new Vector2(0.0f, 0.0f);
    private float nodeEachHeight;

    private int nodeJumpNum;

    private int haveJumpNum;

    public void ToJumpPoint(float jumpTime, Vector2 LengthPoint, float jumpHeight, System.Action jumpfinish)
    {
        nodeFinishJump = jumpfinish;

        // Step count is derived from the physics timestep, rounded; e.g. 0.5 s at 0.02 s gives 25
        // steps. A zero step count makes the per-step divisions below infinite.
        nodeJumpNum = (int)((jumpTime / Time.fixedDeltaTime) + 0.5);
        haveJumpNum = 0;
        nodeEachHeight = jumpHeight / nodeJumpNum;

        nodeEachLength.x = LengthPoint.x / nodeJumpNum;
        nodeEachLength.y = LengthPoint.y / nodeJumpNum;

        nodeEndPoint.x = transform.localPosition.x + LengthPoint.x;
        nodeEndPoint.y = transform.localPosition.y + LengthPoint.y;
    }


    void FixedUpdate()
    {
        // Zero steps, as after finishing or before any jump, leaves the object untouched.
        if (nodeJumpNum > haveJumpNum)
        {
            Vector2 NewPosition = new Vector2(transform.localPosition.x, transform.localPosition.y);
            NewPosition.x += nodeEachLength.x;
            NewPosition.y += nodeEachLength.y;

            // With 25 steps, integer halving gives 12 rising steps and 13 falling ones, so the
            // vertical arc does not quite cancel; the snap below absorbs the drift.
            if ((nodeJumpNum / 2) > haveJumpNum)
            {
                NewPosition.y += nodeEachHeight;
            }
            else
            {
                NewPosition.y -= nodeEachHeight;
            }

            transform.localPosition = NewPosition;

            haveJumpNum++;
            if (nodeJumpNum <= haveJumpNum)
            {
                //ju wei
                transform.localPosition = nodeEndPoint;

                // The counters reset before the callback, which must not be null and may start the
                // next jump.
                haveJumpNum = 0;
                nodeJumpNum = 0;
                nodeFinishJump();
            }

        }
    }
}
