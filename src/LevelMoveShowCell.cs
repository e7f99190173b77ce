using UnityEngine;

public partial class LevelMoveShow : MonoBehaviour
{
    //拖动的象限 与要检测的格子
    void CheckItemMoveCell(int px, int py, Vector3 touchPoint, float moveLength, out Vector2 cellNumArray, out int Turn)
    {
        // Whole cells dragged, rounded the way TouchEnd rounds them.
        int step = (int)(moveLength / ItemCellWidth + 0.5);
        cellNumArray = new Vector2(0, 0);
        // Turns are the drag's quadrants: 1 and 2 run along the rows (y), 3 and 4 along the
        // columns (x). In turns 1 and 4 the first cell checked is the block's own hidden tail, so
        // one more cell is counted.
        if (touchPoint.x >= 0 && touchPoint.y >= 0)
        {
            Turn = 1;
            cellNumArray.y = step + 1;
        }
        else if (touchPoint.x < 0 && touchPoint.y < 0)
        {
            Turn = 2;
            cellNumArray.y = -step;
        }
        else if (touchPoint.x >= 0)
        {
            Turn = 3;
            cellNumArray.x = -step;
        }
        else
        {
            Turn = 4;
            cellNumArray.x = step + 1;
        }
        // The farthest cell that TouchMove checks must lie on the board.
        int endX = px + (int)cellNumArray.x;
        int endY = py + (int)cellNumArray.y;
        if (endX < 0 || endY < 0 || endX > ItemCellNum - 1 || endY > ItemCellNum - 1)
        {
            Turn = -1;
        }
    }
}
