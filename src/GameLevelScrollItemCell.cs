/*
 * Draws a small view of a level inside this rect from a layout string of digits treated as a
 * square grid. Grid points lie on a diamond fitted to the rect, and each non-zero digit creates a
 * horizontal, vertical or boat block placed midway between its cell and the next one along. Two
 * adjacent cells of the same type are named x00 then x01, and blocks whose name ends in 1 are
 * hidden, so each pair is drawn as one block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GameLevelScrollItemCell : MonoBehaviour
{
    public GameObject objNodeBoat;
    public GameObject objNodeHeng;
    public GameObject objNodeSu;
    /// <summary>
    /// Holds anchor positions in the range 0–1, in row-major order with index column + row*n. They
    /// are reused while the count still matches.
    /// </summary>
    private List<Vector2> nodePoint = new List<Vector2>();

    private float ResetNodePoint(int LevelLength)
    {
        // Treats the layout length as a perfect square, so 16 characters give a 4x4 grid. For a
        // length such as 20, the root truncates to 4 and characters past 16 have no point of their
        // own.
        int node_Num = (int)Mathf.Sqrt(LevelLength);
        Vector2 size = GetComponent<RectTransform>().rect.size;

        //控件的半对角线长度
        float CornerLenght = Mathf.Sqrt(Mathf.Pow(size.x / 2, 2) + Mathf.Pow(size.y / 2, 2));
        // The half-diagonal divided by n, which is the pixel length of one step along the diamond.
        float cellWidth = CornerLenght / node_Num;
        // The cache is keyed on the point count alone, so the points are rebuilt only when the
        // grid size changes.
        if (nodePoint.Count == node_Num * node_Num)
        {
            return cellWidth;
        }

        nodePoint.Clear();

        // The sines of these angles scale each diamond step to half a column of width and half a
        // row of height: CornerLenght/n*sin(jiaoA) = (w/2)/n and CornerLenght/n*sin(jiaoB) =
        // (h/2)/n.
        float jiaoA = Mathf.Atan(size.x / size.y);
        float jiaoB = Mathf.Atan(size.y / size.x);

        //计算A,B的x y分量
        for (int i = 0; i < node_Num; i++)
        {
            for (int j = 0; j < node_Num; j++)
            {
                // Works out to anchor x = 0.5 + (i - j)/(2n) and y = (1 + i + j)/(2n), where j is
                // the column and i the row. For n = 4, (0,0) lands at (0.5, 0.125), column 3 row 0
                // at (0.125, 0.5), and (3,3) at (0.5, 0.875).
                Vector2 pointA = new Vector2(0f, 0f);
                pointA.x = size.x / 2 - j * (CornerLenght / node_Num * Mathf.Sin(jiaoA));
                pointA.x = (pointA.x + CornerLenght / node_Num * Mathf.Sin(jiaoA) * i) / size.x;
                pointA.y = Mathf.Sin(jiaoB) * CornerLenght / node_Num + j * CornerLenght / node_Num * Mathf.Sin(jiaoB);
                pointA.y = (pointA.y + (i * Mathf.Sin(jiaoB) * CornerLenght / node_Num)) / size.y;
                nodePoint.Add(pointA);
            }
        }

        return cellWidth;
    }

    /// <summary>
    /// Scans the direct children in order for a GameBlock with the given tag. The last match wins,
    /// an empty result means none, and every child is expected to carry a GameBlock.
    /// </summary>
    private string GetChildBlockNameByTag(int Tag)
    {
        int childNum = transform.childCount;
        string retName = string.Empty;

        for (int i = 0; i < childNum; i++)
        {
            GameBlock nodeBlocks = transform.GetChild(i).GetComponent<GameBlock>();
            int blockTag = nodeBlocks.GetBlockTag();
            if (Tag == blockTag)
            {
                retName = nodeBlocks.GetBlockName();
            }
        }
        return retName;
    }

    /// <summary>
    /// Expects BlockType to be one of the three tile types. The block is anchored at a single point
    /// with a centre pivot and scaled to cover two diamond steps.
    /// </summary>
    private void AddBlockToGame(int BlockType, int BlockTag, string BlockName, Vector2 Point, float cellWidth)
    {
        GameObject gameBlock = null;
        if (BlockType == (int)LevelType.TileHeng)
        {
            gameBlock = Instantiate(objNodeHeng, transform);
        }
        else if (BlockType == (int)LevelType.TileSu)
        {
            gameBlock = Instantiate(objNodeSu, transform);
        }
        else if (BlockType == (int)LevelType.TileBoat)
        {
            gameBlock = Instantiate(objNodeBoat, transform);
        }

        GameBlock blocks = gameBlock.GetComponent<GameBlock>();
        blocks.SetGameType(BlockTag, BlockName);

        RectTransform objRectBlock = gameBlock.GetComponent<RectTransform>();
        objRectBlock.anchorMax = Point;
        objRectBlock.anchorMin = Point;
        objRectBlock.pivot = new Vector2(0.5f, 0.5f);

        Transform TranBlo = gameBlock.transform.Find("Img_Block");
        RectTransform objBlockIcon = TranBlo.GetComponent<RectTransform>();
        float blockScale = GetBlockScale(cellWidth, BlockType, objBlockIcon.sizeDelta.x);

        objRectBlock.localScale = new Vector3(blockScale, blockScale, blockScale);

        // A name ending in 1 marks the second cell of a pair, which stays hidden so the first
        // block of the pair stands for both cells.
        if (int.Parse(BlockName) % 10 == 1)
        {
            gameBlock.SetActive(false);
        }
    }

    /// <summary>
    /// Two steps projected onto the horizontal give 2*cellWidth*cos(jiaoB) = w/n, the rect width of
    /// one column. The image is scaled to that width, so a 400-px rect with a 4x4 grid and a 100-px
    /// image gives scale 1.
    /// </summary>
    private float GetBlockScale(float CellWidth, int BlockID, float BlockWidth)
    {
        float width = CellWidth * 2;
        Vector2 size = GetComponent<RectTransform>().rect.size;
        float jiaoB = Mathf.Atan(size.y / size.x);
        width = width * Mathf.Cos(jiaoB);

        return width / BlockWidth;
    }

    /// <summary>
    /// Returns the midpoint between this cell's point and the next point in the following row
    /// (vertical blocks) or at the following index (other types), so a block sits centred across
    /// two cells. An index outside the list returns (0,0).
    /// </summary>
    private Vector2 GetBlockPointByType(int PointX, int PointY, int BlockType, int cellNum)
    {
        if (PointX + PointY * cellNum >= nodePoint.Count)
        {
            return new Vector2(0, 0);
        }

        Vector2 PointA = nodePoint[PointX + PointY * cellNum];
        Vector2 PointB;
        if (BlockType == (int)LevelType.TileSu)
        {
            if (PointX + (PointY + 1) * cellNum >= nodePoint.Count)
            {
                return new Vector2(0, 0);
            }
            PointB = nodePoint[PointX + (PointY + 1) * cellNum];
        }
        else
        {
            if (PointX + PointY * cellNum + 1 >= nodePoint.Count)
            {
                return new Vector2(0, 0);
            }
            PointB = nodePoint[PointX + PointY * cellNum + 1];
        }

        return new Vector2((PointA.x + PointB.x) / 2f, (PointA.y + PointB.y) / 2f);
    }


    public void UpdateLevelItemCell(string gameInfo)
    {
        float cellWidth = ResetNodePoint(gameInfo.Length);

        int cellNum = (int)Mathf.Sqrt(gameInfo.Length);

        for (int i = 0; i < gameInfo.Length; i++)
        {
            // Each character is one cell, and "0" means the cell is empty and gets no block.
            string testStr = gameInfo.Substring(i, 1);

            if (testStr == "0")
            {
                continue;
            }


            // Decodes the index in row-major order: with n = 4, i = 6 gives column 2, row 1.
            int PointX = i % cellNum;
            int PointY = i / cellNum;

            Vector2 pointValue = GetBlockPointByType(PointX, PointY, int.Parse(testStr), cellNum);

            if (testStr == ((int)LevelType.TileHeng).ToString())
            {
                // Tags encode position as column + row*100, so tag - 1 is the left neighbour and
                // tag - 100 the cell above. Blocks made earlier in this loop are already children,
                // so a left neighbour named 200 makes this block 201, which is then hidden.
                string leftBlockName = GetChildBlockNameByTag(PointX + PointY * 100 - 1);
                if (leftBlockName == "200")
                {
                    AddBlockToGame((int)LevelType.TileHeng, PointX + PointY * 100, "201", pointValue, cellWidth);
                }
                else
                {
                    AddBlockToGame((int)LevelType.TileHeng, PointX + PointY * 100, "200", pointValue, cellWidth);
                }
            }
            else if (testStr == ((int)LevelType.TileSu).ToString())
            {
                // Pairs cells the same way vertically: a block directly above named 210 makes this
                // block the hidden second half, 211.
                string upperBlockName = GetChildBlockNameByTag(PointX + (PointY - 1) * 100);

                if (upperBlockName == "210")
                {
                    AddBlockToGame((int)LevelType.TileSu, PointX + PointY * 100, "211", pointValue, cellWidth);
                }
                else
                {
                    AddBlockToGame((int)LevelType.TileSu, PointX + PointY * 100, "210", pointValue, cellWidth);
                }
            }
            else if (testStr == ((int)LevelType.TileBoat).ToString())
            {
                // Pairs boats left to right: a left neighbour named 500 makes this block 501.
                string leftBlockName = GetChildBlockNameByTag(PointX + PointY * 100 - 1);
                if (leftBlockName == "500")
                {
                    AddBlockToGame((int)LevelType.TileBoat, PointX + PointY * 100, "501", pointValue, cellWidth);
                }
                else
                {
                    AddBlockToGame((int)LevelType.TileBoat, PointX + PointY * 100, "500", pointValue, cellWidth);
                }
            }
        }
    }

}
