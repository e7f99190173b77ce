/*
 * Places two rabbits on the diamond-shaped level board and starts the first jump. ResetLeveShow
 * finds the row of the '5' cell, anchors Img_InJump at that row on the board's lower-right edge
 * and Img_OutJump one edge length across on the opposite edge, and puts a rabbit on each.
 * RabbitJump then makes the first hop and hands the rabbits to Panel_Move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelActionShow : MonoBehaviour
{
    public GameObject waitRabbit;
    public GameObject jumpRabbit;
    public GameObject showLoveParticle;

    /// <summary>
    /// Returns the jumping rabbit, the waiting rabbit and the particle object in that order, and
    /// RabbitJump relies on index 0. The particle entry is the referenced object, not a new
    /// instance. A bottom-centre pivot makes each rabbit stand on its anchor.
    /// </summary>
    List<GameObject> MakeRabbitShow(GameObject inStep,GameObject OutStep)
    {
        GameObject outInstantiateRabbit = Instantiate(waitRabbit,OutStep.transform);
        RectTransform tmpRabbitRec = outInstantiateRabbit.GetComponent<RectTransform>();
        tmpRabbitRec.anchorMax = new Vector2(.5f, .5f);
        tmpRabbitRec.anchorMin = new Vector2(.5f, .5f);
        tmpRabbitRec.pivot = new Vector2(.5f, 0f);

        GameObject inInstantiateRabbit = Instantiate(jumpRabbit, inStep.transform);
        RectTransform tmpSetRectTransform = inInstantiateRabbit.GetComponent<RectTransform>();
        tmpSetRectTransform.anchorMax = new Vector2(.15f, 1f);
        tmpSetRectTransform.anchorMin = new Vector2(.15f, 1f);
        tmpSetRectTransform.pivot = new Vector2(.5f, 0f);

        List<GameObject> rabbitList = new List<GameObject>();
        rabbitList.Add(inInstantiateRabbit);
        rabbitList.Add(outInstantiateRabbit);
        rabbitList.Add(showLoveParticle);
        return rabbitList;
    }


    public void ResetLeveShow(string LevelInfo)
    {
        // The level string is a square grid, so its side is the square root, e.g. 36 characters
        // give 6.
        int CellNum = (int)Mathf.Sqrt(LevelInfo.Length);
        Vector2 showRunPanelSize = gameObject.GetComponent<RectTransform>().rect.size;
        // Half the panel diagonal equals each edge of the diamond joining the side midpoints, and
        // Radina is that edge's angle to the horizontal.
        float lineLength = Mathf.Sqrt(Mathf.Pow(showRunPanelSize.x / 2, 2) + Mathf.Pow(showRunPanelSize.y / 2, 2));
        float Radina = Mathf.Atan(showRunPanelSize.y / showRunPanelSize.x);

        List<Vector2> HaveShowPointList = new List<Vector2>();
        for (int i = 0; i < CellNum; i++)
        {
            Vector2 perPoint = new Vector2(0, 0);
            // Centre of row i along the edge from the bottom midpoint, at (2i+1)/2 cells, e.g.
            // with 6 cells row 0 sits at 1/12 of the edge.
            perPoint.x = showRunPanelSize.x / 2 + Mathf.Cos(Radina) * ((lineLength / CellNum) /2 * (1+i*2));
            perPoint.y = Mathf.Sin(Radina) * ((lineLength / CellNum) / 2 * (1 + i * 2));
            HaveShowPointList.Add(perPoint);
        }
        GameObject inJump = GameObject.Find("Img_InJump");
        GameObject outJump = GameObject.Find("Img_OutJump");
        // Turns the position of '5' into a row index, one point for each of the CellNum rows. The
        // boat's head never sits in the last column, so the + 1 keeps it in its own row.
        int boatRow = (LevelInfo.IndexOf('5') + 1) / CellNum;
        // '5' at index 13 of a 36-character string gives 14 / 6 = 2; a string without '5' gives
        // IndexOf -1 and row 0.
        Vector2 InPoint = HaveShowPointList[boatRow];
        Vector2 OutPoint = new Vector2(0, 0);
        // Anchors are fractions of the parent rect, so both points are divided by the panel size
        // after OutPoint is moved one edge length across.
        OutPoint.x = (InPoint.x - Mathf.Cos(Radina) * lineLength) / showRunPanelSize.x;
        OutPoint.y = (InPoint.y + Mathf.Sin(Radina) * lineLength) / showRunPanelSize.y;
        InPoint.x = InPoint.x / showRunPanelSize.x;
        InPoint.y = InPoint.y / showRunPanelSize.y;
        inJump.GetComponent<RectTransform>().anchorMin = InPoint;
        inJump.GetComponent<RectTransform>().anchorMax = InPoint;
        outJump.GetComponent<RectTransform>().anchorMin = OutPoint;
        outJump.GetComponent<RectTransform>().anchorMax = OutPoint;

        List<GameObject> rabbitShowList = MakeRabbitShow(inJump, outJump);
        StartCoroutine(RabbitJump(rabbitShowList, lineLength, CellNum, Radina));
    }

    /// <summary>
    /// After one second the jumping rabbit hops one cell length in the OutPoint direction. When the
    /// hop ends, Panel_Move receives RabbitBeginJump, and DontRequireReceiver avoids an error if
    /// nothing handles it.
    /// </summary>
    IEnumerator RabbitJump(List<GameObject> rabbit,float lineLength,int CellNum,float radinaSu)
    {
        GameObject inJump = rabbit[0];
        yield return new WaitForSeconds(1f);
        NodeJumpAction jumpAction = inJump.GetComponent<NodeJumpAction>();
        Vector2 jumpPoint = new Vector2(0, 0);
        jumpPoint.x = -lineLength / CellNum * Mathf.Cos(radinaSu);
        jumpPoint.y = lineLength / CellNum * Mathf.Sin(radinaSu);
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Jump();
        jumpAction.ToJumpPoint(0.2f, jumpPoint, lineLength / CellNum, () => transform.parent.Find("Panel_Move").SendMessage("RabbitBeginJump", rabbit, SendMessageOptions.DontRequireReceiver));
    }
}
