/*
 * Draws the inner grid lines of the diamond-shaped level board, CellNum - 1 in each of two
 * directions, each as a rotated copy of cellLine under the showLine child.
 */
using UnityEngine;

public class LevelLineShow : MonoBehaviour
{

    public GameObject cellLine;

    /// <summary>
    /// Anchor and pivot sit at the line's start, and the zero position places it exactly on point.
    /// Center picks the pivot's y edge, 0 or 1. The line runs length units along its x axis.
    /// </summary>
    void MakeShowLine(float length,float rotateDu,Vector2 point,int Center)
    {
        GameObject showLinePanel = transform.Find("showLine").gameObject;
        GameObject showLine = Instantiate(cellLine);
        RectTransform tmpRectTransform = showLine.GetComponent<RectTransform>();
        showLine.transform.SetParent(showLinePanel.transform);
        tmpRectTransform.Rotate(new Vector3(0, 0, rotateDu));
        // SetParent keeps the world transform, so the scale is reset to 1 after parenting.
        tmpRectTransform.localScale = new Vector3(1, 1, 1);
        tmpRectTransform.sizeDelta = new Vector2(length, tmpRectTransform.sizeDelta.y);
        tmpRectTransform.anchorMax = point;
        tmpRectTransform.anchorMin = point;
        tmpRectTransform.pivot = new Vector2(0, Center);
        tmpRectTransform.anchoredPosition3D = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Places line starts at each whole-cell mark along two edges of the diamond, at (i+1)/CellNum
    /// of an edge: 6 cells give 5 lines per direction, at 1/6 to 5/6.
    /// </summary>
    public void ResetLeveShow(string LevelInfo)
    {
        int CellNum = (int)Mathf.Sqrt(LevelInfo.Length);
        Vector2 showRunPanelSize = gameObject.GetComponent<RectTransform>().rect.size;
        float lineLength = Mathf.Sqrt(Mathf.Pow(showRunPanelSize.x/2,2) + Mathf.Pow(showRunPanelSize.y / 2, 2));
        Debug.Log(showRunPanelSize.x+","+ showRunPanelSize.y+ "+ling length:"+ lineLength);
        float Radina = Mathf.Atan(showRunPanelSize.x / showRunPanelSize.y);
        // Radians to degrees (180·R/π); on a square panel R is π/4, giving 45.
        float angleDu = 180 / (Mathf.PI / Radina);

        for (int i = 0; i < CellNum - 1; i++)
        {
            Vector2 perPoint = new Vector2(0, 0);
            // This first set starts on the edge from the left midpoint down to the bottom
            // midpoint, with pivot y 1.
            perPoint.x = Mathf.Sin(Radina) * (lineLength / CellNum * (i + 1)) / showRunPanelSize.x;
            perPoint.y = (showRunPanelSize.y/2 - Mathf.Cos(Radina) * (lineLength / CellNum * (i + 1))) / showRunPanelSize.y;
            MakeShowLine(lineLength, -angleDu, perPoint, 1);
        }

        // The second set starts on the edge from the bottom midpoint to the right midpoint, uses
        // the complementary angle and has pivot y 0.
        Radina= Mathf.Atan(showRunPanelSize.y / showRunPanelSize.x);
        angleDu = 180 / (Mathf.PI / Radina);

        for (int i = 0; i < CellNum - 1; i++)
        {
            Vector2 perPoint = new Vector2(0, 0);
            perPoint.x = (showRunPanelSize.x / 2 + Mathf.Cos(Radina) * (lineLength / CellNum * (i + 1))) / showRunPanelSize.x;
            perPoint.y = Mathf.Sin(Radina) * (lineLength / CellNum * (i + 1)) / showRunPanelSize.y;
            MakeShowLine(lineLength, 90 - angleDu, perPoint, 0);
        }
    }
}
