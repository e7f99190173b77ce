/*
 * Builds and runs a sliding-block puzzle drawn as a diamond grid inside this RectTransform.
 * ResetLeveShow reads a square level string, computes the cell centres and places two-cell
 * horizontal, vertical and boat blocks as children tagged PointX + PointY * 100. After
 * RabbitBeginJump sets gameState to 1, Update sends touch phases to TouchBegin, TouchMove and
 * TouchEnd. These pick a block by a diamond hit-test, drag it along one grid axis only through
 * free cells, and snap it to whole cells on release, rewriting the tags. Hint strings drive an
 * arrow and limit which block can be selected, and the boat reaching MasterGameOver starts the
 * jump animation and end effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class LevelMoveShow : MonoBehaviour
{
    /// <summary>
    /// Prefabs cloned by AddBlockToGame for the horizontal, vertical and boat types; each needs a
    /// GameBlock and an Img_Block child with a RectTransform.
    /// </summary>
    public GameObject blockHeng;
    public GameObject blockSu;
    public GameObject rabbitboat;
    public GameObject jumpRabbit;
    /// <summary>
    /// Prefab cloned by ShowHelpArrow into nodeShowArrow.
    /// </summary>
    public GameObject helpArrow;
    /// <summary>
    /// Comma-separated hint entries, the first being the current one: char 0 is a block type digit,
    /// char 2 the arrow length in cells, chars 3-4 the start x,y and chars 5-6 the end x,y, all
    /// single digits; null when no hint is active.
    /// </summary>
    string nodeHelpString;
    GameObject nodeShowArrow;

    /// <summary>
    /// Screen position where the current touch began on the board; TouchMove measures the drag from
    /// it.
    /// </summary>
    Vector2 gameTouchBegin = new Vector2(0, 0);
    /// <summary>
    /// Normalized (0..1) centres of the diamond cells, indexed PointX + PointY * ItemCellNum and
    /// used directly as anchor positions.
    /// </summary>
    List<Vector2> nodePoint = new List<Vector2>();
    GameObject nodeBoat;
    /// <summary>
    /// The visible block chosen by the current touch, or null.
    /// </summary>
    GameObject preTouchObj;

    /// <summary>
    /// Side length of one diamond cell in board units; a drag of this length moves a block exactly
    /// one cell.
    /// </summary>
    float ItemCellWidth;
    int ItemCellNum;

    /// <summary>
    /// Drag length and direction of the last accepted drag in the current touch; TouchBegin sets
    /// both to -1 and TouchEnd acts only once TouchMove has stored real values.
    /// </summary>
    float ItemMoveLength;
    /// <summary>
    /// As used by GetMovePoint and TouchEnd, 1 and 2 move toward larger and smaller PointY (tag
    /// ±100), 3 and 4 toward smaller and larger PointX (tag ∓1, ±1).
    /// </summary>
    int ItemMoveTurn;//1 横着   2 横着  3 竖着  4 竖着     四个象限; 

    /// <summary>
    /// Tag the boat's visible half must reach to end the level; set when the boat is placed.
    /// </summary>
    int MasterGameOver;

    private int gameState = 0;//0未开始 1运行中  2 游戏结束

    /// <summary>
    /// Set by RabbitBeginJump and animated by ShowGameOver.
    /// </summary>
    GameObject nodeJumpRabbit;
    GameObject nodeWaitRabbit;
    GameObject nodeShowLoveParticle;

    //计算节点坐标
    float ResetNodePoint(int LevelLength)
    {
        // The level string is square, so its length gives the cells per side (36 gives 6).
        // lineWidth is the rect's half diagonal, which is the side of the diamond board, so
        // itemWidth is the side of one cell.
        int cellnum = (int)Mathf.Sqrt(LevelLength);
        Vector2 nodeSize = GetComponent<RectTransform>().rect.size;
        float lineWidth = Mathf.Sqrt(Mathf.Pow(nodeSize.y / 2, 2)+Mathf.Pow(nodeSize.x/2,2));
        float itemWidth = lineWidth / cellnum;
        ItemCellNum = cellnum;
        // When the list already holds cellnum² entries it is kept as is; only itemWidth is
        // recomputed from the current rect.
        if (nodePoint.Count == cellnum * cellnum)
        {
            Debug.Log("不清空清空表数据");
            return itemWidth;
        }
        nodePoint.Clear();
        Debug.Log("清空表数据");

        // lineWidth / cellnum * sin(jiaoA) reduces to w / (2n) and the sin(jiaoB) term to h /
        // (2n), so cell (a, b) ends up at x = 0.5 + (a - b) / (2n), y = (1 + a + b) / (2n): the
        // centre of a diamond cell on a board spanning 0..1. With n = 6, (0,0) is (0.5, 0.083) at
        // the bottom tip and (5,5) is (0.5, 0.917).
        float jiaoA = Mathf.Atan(nodeSize.x / nodeSize.y);
        float jiaoB = Mathf.Atan(nodeSize.y / nodeSize.x);
        //初始化 点坐标
        for (int a = 0; a < cellnum; a++)
        {
            // The list index is a * n + b, read elsewhere as PointX + PointY * n, so b is PointX
            // (left-up on screen) and a is PointY (right-up).
            for (int b = 0; b < cellnum; b++)
            {
                Vector2 nodePoint_ = new Vector2(0, 0);
                nodePoint_.x = nodeSize.x / 2 - (b * (lineWidth / cellnum * Mathf.Sin(jiaoA)));
                nodePoint_.x = (nodePoint_.x + (lineWidth / cellnum * Mathf.Sin(jiaoA)) * a) / nodeSize.x;

                nodePoint_.y = Mathf.Sin(jiaoB) * lineWidth / cellnum + b * (lineWidth / cellnum * Mathf.Sin(jiaoB));
                nodePoint_.y = (nodePoint_.y + a * Mathf.Sin(jiaoB) * lineWidth / cellnum) / nodeSize.y;
                nodePoint.Add(nodePoint_);
            }
        }
        return itemWidth;
    }

    String GetChildBlockNameByTag(int Tag)
    {
        // Scans every child without stopping, so with duplicate tags the last match wins; returns
        // the empty string when no GameBlock has the tag.
        int count = transform.childCount;
        string rString = string.Empty;
        for (int a = 0; a < count; a++)
        {
            Transform tChild = transform.GetChild(a);
            GameBlock gamBlock = tChild.GetComponent<GameBlock>();
            if (gamBlock == null)
            {
                continue;
            }
            int childTag = gamBlock.GetBlockTag();
            if (Tag == childTag)
            {
                rString = gamBlock.GetBlockName();
            }
        }
        return rString;
    }

    void AddBlockToGame(int BlockType, int BlockTag, string BlockName, Vector2 Point, float cellWidth)
    {
        // Both anchors collapse onto Point with a centred pivot, so the block sits at that
        // normalized spot whatever the board's size.
        GameObject blockNode = null;

        if (BlockType == (int)GameBlockType.Block_Heng)
        {
            blockNode = Instantiate(blockHeng, transform);
        }
        else if (BlockType == (int)GameBlockType.Block_Su)
        {
            blockNode = Instantiate(blockSu, transform);
        }
        else if (BlockType == (int)GameBlockType.Block_boat)
        {
            blockNode = Instantiate(rabbitboat, transform);
        }
        GameBlock gameBlock = blockNode.GetComponent<GameBlock>();
        gameBlock.SetGameType(BlockTag, BlockName);
        RectTransform nodeRect = blockNode.GetComponent<RectTransform>();
        nodeRect.anchorMin = Point;
        nodeRect.anchorMax = Point;
        nodeRect.pivot = new Vector2(0.5f, 0.5f);
        Transform nodeSub = blockNode.transform.Find("Img_Block");
        RectTransform nodeSubRect = nodeSub.GetComponent<RectTransform>();
        float scale = GetBlockScale(cellWidth, BlockType, nodeSubRect.sizeDelta.x);
        nodeRect.localScale = new Vector3(scale, scale, scale);
        // A name ending in 1 marks the second cell of a two-cell block. It stays an inactive child
        // only so its tag records the occupied cell, while the block ending in 0 is drawn across
        // both cells. The visible boat half is kept in nodeBoat for RabbitBeginJump.
        if (int.Parse(BlockName) % 10 == 1)
        {
            blockNode.SetActive(false);
        }
        else
        {
            if (BlockType == (int)GameBlockType.Block_boat)
            {
                nodeBoat = blockNode;
            }
        }
    }

    //计算缩放比例
    float GetBlockScale(float CellWidth, int BlockID, float BlockWidth)
    {
        // 2 * CellWidth * cos(atan(h/w)) reduces to w / n, the horizontal span of two cells along
        // either axis. The image is scaled to that span: w = 600, n = 6 and an image 200 wide give
        // 100 / 200 = 0.5.
        float lineWidth = CellWidth * 2;
        Vector2 nodeSize = GetComponent<RectTransform>().rect.size;
        float jiaoB = Mathf.Atan(nodeSize.y / nodeSize.x);
        lineWidth = lineWidth * Mathf.Cos(jiaoB);
        return  lineWidth / BlockWidth;
    }

    Vector2 GetBlockPointByType(int PointX, int PointY, int BlockType, int cellNum)
    {
        // Returns the midpoint of the tagged cell's centre and the next cell along the block's
        // axis (next PointY for vertical, next PointX otherwise), where a two-cell block is
        // centred; indexes past the list give (0, 0). With n = 6, PointX 2, PointY 1 horizontal
        // averages entries 8 and 9.
        if ((PointX + PointY * cellNum) >= nodePoint.Count)
        {
            return new Vector2(0, 0);
        }
        Vector2 startPoint = nodePoint[PointX + PointY * cellNum];
        Vector2 endpoint;
        if (BlockType == (int)GameBlockType.Block_Su)
        {
            if ((PointX + (PointY + 1) * cellNum) >= nodePoint.Count)
            {
                return new Vector2(0, 0);
            }
            endpoint = nodePoint[PointX + (PointY + 1) * cellNum];
        }
        else
        {
            if ((PointX + PointY * cellNum + 1) >= nodePoint.Count)
            {
                return new Vector2(0, 0);
            }

            endpoint = nodePoint[PointX + PointY * cellNum + 1];
        }
        return new Vector2((startPoint.x + endpoint.x) / 2, (startPoint.y + endpoint.y) / 2);
    }

    public void RabbitBeginJump(List<GameObject> rabbit)
    {
        // Expects the jumping rabbit, the waiting rabbit and the particle object in that order.
        // Parenting to nodeBoat, set only by ResetLeveShow, makes the rabbit ride along as the
        // boat is dragged, and gameState 1 lets Update handle touches.
        nodeJumpRabbit = rabbit[0];
        nodeWaitRabbit = rabbit[1];
        nodeShowLoveParticle = rabbit[2];
        nodeJumpRabbit.transform.SetParent(nodeBoat.transform);
        gameState = 1;
    }

    public void ResetLeveShow(string LevelInfo)
    {
        // Any hint and arrow are dropped, and input stays off until RabbitBeginJump runs again.
        nodeHelpString = null;
        if (nodeShowArrow)
        {
            Destroy(nodeShowArrow);
        }
        nodeShowArrow = null;

        float itemCellWidth = ResetNodePoint(LevelInfo.Length);
        ItemCellWidth = itemCellWidth;
        gameState = 0;

        //清空原有数据
        for (int a = transform.childCount, i = 0; i < a; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        // Destroy takes effect at the end of the frame, so the old blocks are detached now and
        // the tag lookups below see only the new level's blocks.
        transform.DetachChildren();

        // Each character is one cell, read row by row: index a gives PointX = a % n and PointY = a
        // / n, and every block is tagged PointX + PointY * 100. '0' leaves the cell empty.
        int LevelCellNum = (int)Mathf.Sqrt(LevelInfo.Length);
        //添加新的节点
        for (int a = 0; a < LevelInfo.Length; a++)
        {
            String levelItem = LevelInfo.Substring(a, 1);
            if (levelItem == "0")
            {
                continue;
            }
            //创建块
            int px = a % LevelCellNum;
            int py = a / LevelCellNum;
            // This local shadows the nodePoint field inside the loop; GetBlockPointByType still
            // reads the field.
            Vector2 nodePoint = GetBlockPointByType(px, py, int.Parse(levelItem), LevelCellNum);
            if (levelItem == "" + (int)GameBlockType.Block_Heng)
            {
                // A cell starts a new horizontal block ("200") unless the cell to its left started
                // one, in which case it becomes that block's second cell ("201"). Four horizontal
                // cells in a row therefore give 200, 201, 200, 201.
                string childName = GetChildBlockNameByTag(px + py * 100 - 1);
                if (childName == "200")
                {
                    AddBlockToGame((int)GameBlockType.Block_Heng, px + py * 100, "201", nodePoint, itemCellWidth);
                }
                else
                {
                    AddBlockToGame((int)GameBlockType.Block_Heng, px + py * 100, "200", nodePoint, itemCellWidth);
                }
            }
            else if (levelItem == "" + (int)GameBlockType.Block_Su)
            {
                // Same pairing down a column: a "210" directly above makes this cell its second
                // half ("211").
                string childName = GetChildBlockNameByTag(px + (py - 1) * 100);
                if (childName == "210")
                {
                    AddBlockToGame((int)GameBlockType.Block_Su, px + py * 100, "211", nodePoint, itemCellWidth);
                }
                else
                {
                    AddBlockToGame((int)GameBlockType.Block_Su, px + py * 100, "210", nodePoint, itemCellWidth);
                }
            }
            else if (levelItem == "" + (int)GameBlockType.Block_boat)
            {
                String childString = GetChildBlockNameByTag(px + py * 100 - 1);
                if (childString == "500")
                {
                    AddBlockToGame((int)GameBlockType.Block_boat, px + py * 100, "501", nodePoint, itemCellWidth);
                }
                else
                {
                    // The level ends when the boat's tag has grown by ItemCellNum - 2 along the
                    // same row. With n = 6, a boat at PointX 0, PointY 2 has tag 200 and target
                    // 204, so it then fills the row's last two cells.
                    MasterGameOver = px + py * 100 + ItemCellNum - 2;
                    AddBlockToGame((int)GameBlockType.Block_boat, px + py * 100, "500", nodePoint, itemCellWidth);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Touches are ignored unless a level is running, and only the first touch is read.
        if ((Input.touchCount > 0) && (gameState == 1))
        {
            Vector2 nodeSize = GetComponent<RectTransform>().sizeDelta;
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                // A touch that begins off the board selects nothing.
                preTouchObj = null;
                // The touch is raycast into 2D physics, and the collider it hits gives the local
                // frame used for the bounds check.
                Vector3 mouseworldPoint = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                Vector2 pp = new Vector2(mouseworldPoint.x, mouseworldPoint.y);
                RaycastHit2D hit = Physics2D.Raycast(pp, Camera.main.transform.forward);
                if (null != hit.collider)
                {
                    GameObject target = hit.transform.gameObject;
                    Vector2 mouseLocalPoint1 = target.transform.InverseTransformPoint(hit.point);
                    mouseLocalPoint1.x = mouseLocalPoint1.x + nodeSize.x / 2;
                    // The point is shifted into the board's bottom-left-origin space before the
                    // bounds check.
                    mouseLocalPoint1.y = nodeSize.y + mouseLocalPoint1.y;
                    Rect nodeRect = new Rect(new Vector2(0, 0), nodeSize);
                    if (!nodeRect.Contains(mouseLocalPoint1))
                    {
                        return;
                    }
                    // Selection happens only here; the screen position is kept for later Moved
                    // frames.
                    TouchBegin(mouseLocalPoint1, nodeSize);

                    gameTouchBegin.x = Input.GetTouch(0).position.x;
                    gameTouchBegin.y = Input.GetTouch(0).position.y;
                }
            }
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // The move from where the touch began, turned from screen pixels into board units.
                Vector3 mouseLocalPoint = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position)) - transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(gameTouchBegin));
                TouchMove(mouseLocalPoint, nodeSize);

                // Returning keeps a Moved frame from also reaching TouchEnd below.
                return;
            }
            // Every phase but Moved and Stationary reaches TouchEnd, the Began frame included;
            // that call does nothing because TouchBegin has just set ItemMoveTurn to -1.
            if (Input.GetTouch(0).phase != TouchPhase.Stationary)
            {
                TouchEnd();
            }
        }
    }

    //选中数据
    void TouchBegin(Vector3 touchPoint, Vector2 nodeSize)
    {
        // Hit-tests the touch, in board pixels with the origin at bottom-left, against every
        // diamond cell.
        preTouchObj = null;
        ItemMoveTurn = -1;
        ItemMoveLength = -1;
        // jiao is atan(w/h), so itemWidth reduces to h / (2n), the distance from a cell centre to
        // its top or bottom tip. 90 - angleDu is the slope of the diamond's edges: w 600, h 300, n
        // 6 give itemWidth 25 and edges at 26.57°.
        float jiao = Mathf.Atan(nodeSize.x / nodeSize.y);
        float itemWidth = ItemCellWidth * Mathf.Cos(jiao);
        float angleDu = 180 / (Mathf.PI / jiao);
        for (int a = 0; a < nodePoint.Count; a++)
        {
            Vector2 nodePoint_ = new Vector2(nodePoint[a].x * nodeSize.x, nodePoint[a].y * nodeSize.y);
            // Below the centre the bottom tip is the reference, otherwise the top tip. The touch
            // is inside when it lies between tip and centre vertically and the line from the tip
            // is steeper than the edge; straight above the tip the ratio is infinite, Atan gives
            // 90°, and it counts.
            if (nodePoint_.y > touchPoint.y)
            {
                Vector2 nodePointC = new Vector2(nodePoint_.x, nodePoint_.y - itemWidth);
                if (nodePointC.y < touchPoint.y)
                {
                    float jAngle = Mathf.Atan(Mathf.Abs(touchPoint.y - nodePointC.y) / Mathf.Abs(touchPoint.x - nodePointC.x));
                    float jAngleDu = 180 / (Mathf.PI / jAngle);
                    if (jAngleDu > (90 - angleDu))
                    {
                        // The loop continues after a match, so a touch accepted by two cells on a
                        // shared edge keeps the later cell's selection and plays a sound for each.
                        GetSelectItem(a);
                        CheckIsInHints();
                        if (preTouchObj != null)
                        {
                            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_SelctBoat();
                        }
                        else 
                        {
                            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_NotSelect();
                        }
                    }
                }
            }
            else
            {
                Vector2 nodePointC = new Vector2(nodePoint_.x, nodePoint_.y + itemWidth);
                if (nodePointC.y > touchPoint.y)
                {
                    float jAngle = Mathf.Atan(Mathf.Abs(touchPoint.y - nodePointC.y) / Mathf.Abs(touchPoint.x - nodePointC.x));
                    float jAngleDu = 180 / (Mathf.PI / jAngle);
                    if (jAngleDu > (90 - angleDu))
                    {
                        GetSelectItem(a);
                        CheckIsInHints();
                        if (preTouchObj != null)
                        {
                            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_SelctBoat();
                        }
                        else {
                            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_NotSelect();
                        }
                    }
                }
            }
        }
    }

    //选中之后移动
    void TouchMove(Vector3 touchPoint, Vector2 nodeSize)
    {
        // Nothing moves without a selection made in TouchBegin.
        if (preTouchObj == null)
        {
            return;
        }
        GameBlock itemLocal = preTouchObj.GetComponent<GameBlock>();
        int ItemTag = itemLocal.GetBlockTag();
        // Only "210" is vertical; boats ("500") move like horizontal blocks.
        int blockType = (int)GameBlockType.Block_Heng;
        if (itemLocal.GetBlockName() == "210")
        {
            blockType = (int)GameBlockType.Block_Su;
        }

        int px = ItemTag % 100;
        int py = ItemTag / 100;

        // Block centre in board pixels, the base GetMovePoint offsets.
        Vector2 ItemPoint = GetBlockPointByType(px, py, blockType, ItemCellNum);
        ItemPoint.x = nodeSize.x * ItemPoint.x;
        ItemPoint.y = nodeSize.y * ItemPoint.y;
        // touchPoint is the drag vector from Update, so this is its length in board units;
        // CheckItemMoveCell turns it into a cell offset and a direction.
        float moveLength = Mathf.Sqrt(Mathf.Pow(touchPoint.x, 2) + Mathf.Pow(touchPoint.y, 2));
        Vector2 cellNumArray;
        int Turn;
        CheckItemMoveCell(px, py, touchPoint, moveLength, out cellNumArray, out Turn);
        // Turn -1 means no usable direction, and the block stays where it was last drawn.
        if (Turn == -1)
        {
            return;
        }
        // Every cell the offset passes must be free, stepping one cell at a time along the one
        // nonzero axis in its sign's direction. On the first blocked cell the method returns
        // before storing anything, so the block keeps its last accepted position and TouchEnd
        // snaps from the last valid drag.
        float baseMaxNum = Mathf.Max(Mathf.Abs(cellNumArray.x), Mathf.Abs(cellNumArray.y));
        for (int a = 1; a <= baseMaxNum; a++)
        {
            int ttx = px;
            int tty = py;
            if ((int)cellNumArray.x == 0)
            {
                tty = tty + a * (int)(Mathf.Abs(cellNumArray.y) / cellNumArray.y);
            }
            else
            {
                ttx = ttx + a * (int)(Mathf.Abs(cellNumArray.x) / cellNumArray.x);
            }
            bool isnull = CheckCellIsNull(ttx, tty, Turn);
            if (!isnull)
            {
                return;
            }
        }
        ItemMoveLength = moveLength;
        ItemMoveTurn = Turn;
        Vector2 itemMovePoint = GetMovePoint(ItemPoint);
        // Back to normalized anchors: the block follows the finger smoothly, not in whole cells.
        itemMovePoint.x = itemMovePoint.x / nodeSize.x;
        itemMovePoint.y = itemMovePoint.y / nodeSize.y;
        RectTransform itemRect = preTouchObj.GetComponent<RectTransform>();
        itemRect.anchorMin = itemMovePoint;
        itemRect.anchorMax = itemMovePoint;
        itemRect.pivot = new Vector2(0.5f, 0.5f);

    }

    // 松手后 放置选中数据
    void TouchEnd()
    {
        if (preTouchObj == null)
        {
            return;
        }
        // No accepted drag since TouchBegin, so there is nothing to place.
        if (ItemMoveTurn == -1 || ItemMoveLength<0)
        {
            return;
        }
        GameBlock itemLocal = preTouchObj.GetComponent<GameBlock>();
        int ItemTag = itemLocal.GetBlockTag();
        // The hidden second cell is one PointX further for horizontal blocks and boats, one PointY
        // (tag + 100) further for vertical ones.
        int nextItemTag = ItemTag + 1;
        string blockNameStr = itemLocal.GetBlockName();
        int blockType = (int)GameBlockType.Block_Heng;
        if (blockNameStr == "210")
        {
            blockType = (int)GameBlockType.Block_Su;
            nextItemTag = ItemTag + 100;
        }
        GameObject itemNextBlock = getChildByTag(nextItemTag);
        // Without the hidden half the release is abandoned and preTouchObj stays set.
        if (itemNextBlock == null)
        {
            Debug.Log("Game Error*************************" + nextItemTag);
            return;
        }
        GameBlock itemNextBlockLocal = itemNextBlock.GetComponent<GameBlock>();
        // Drag length rounds to whole cells: 2.6 cells of drag give (int)(2.6 + 0.5) = 3.
        int step = (int)(ItemMoveLength / ItemCellWidth+0.5);
        // A turn only applies when it matches the block's axis. Otherwise step is ignored and the
        // block snaps back to its old cell, which counts no move below.
        if (ItemMoveTurn == 1 && blockNameStr == "210")
        {
            ItemTag = ItemTag + step * 100;
            nextItemTag = nextItemTag + step * 100;
        }
        else if (ItemMoveTurn == 2 && blockNameStr == "210")
        {
            ItemTag = ItemTag - step * 100;
            nextItemTag = nextItemTag - step * 100;
        }
        else if (ItemMoveTurn == 3 && blockNameStr != "210")
        {
            ItemTag = ItemTag - step;
            nextItemTag = nextItemTag - step;
        }
        else if (ItemMoveTurn == 4 && blockNameStr != "210")
        {
            ItemTag = ItemTag + step;
            nextItemTag = nextItemTag + step;
        }
        // Snap the visible block to the centre of its new pair of cells.
        int px = ItemTag % 100;
        int py = ItemTag / 100;
        Vector2 ItemPoint = GetBlockPointByType(px, py, blockType, ItemCellNum);
        RectTransform itemRect = preTouchObj.GetComponent<RectTransform>();
        itemRect.anchorMin = ItemPoint;
        itemRect.anchorMax = ItemPoint;
        // A step is counted and reported upward only when the tag changed; with
        // SendMessageUpwards' default option a missing receiver logs an error.
        if (ItemTag != itemLocal.GetBlockTag())
        {
            SendMessageUpwards("UserHaveMoveSetp");
            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_MoveBoat();
        }
        // Both halves get new tags so later tag lookups see the block in its new cells; only the
        // visible half was repositioned.
        itemLocal.SetGameType(ItemTag, blockNameStr);
        itemNextBlockLocal.SetGameType(nextItemTag, itemNextBlockLocal.GetBlockName());
        // The boat reaching MasterGameOver ends the level; otherwise an active hint advances or is
        // redrawn.
        if ((blockNameStr == "500") && (MasterGameOver == ItemTag))
        {
            //GameOver
            StartCoroutine(ShowGameOver());

        }
        else 
        {
            if (CheckNeedShowNext())
            {
                ShowArrow();
            }
        }
        preTouchObj = null;
    }

    //给元素打标记
    void SetChildTag(GameObject item, int Tag)
    {
        // Changes only the tag and keeps the block's name.
        GameBlock itemlocal = item.GetComponent<GameBlock>();
        itemlocal.SetGameType(Tag, itemlocal.GetBlockName());
    }
    //通过标记查找节点
    GameObject getChildByTag(int Tag)
    {
        // Returns the first child whose GameBlock has the tag, or null; unlike
        // GetChildBlockNameByTag it stops at the first match, and inactive children count too.
        int childcount = transform.childCount;
        GameObject rObject = null;
        for (int a = 0; a < childcount; a++)
        {
            Transform tchild = transform.GetChild(a);
            GameBlock gblock = tchild.GetComponent<GameBlock>();
            if (gblock == null)
            {
                continue;
            }
            int gTag = gblock.GetBlockTag();
            if (Tag == gTag)
            {
                rObject = tchild.gameObject;
                break;
            }
        }
        return rObject;
    }


    //选中节点处理
    void GetSelectItem(int pointTag)
    {
        // pointTag indexes nodePoint and is turned into the tag scheme PointX + PointY * 100. A
        // visible block with that tag is a block's first cell and is chosen directly.
        int pointX = pointTag % ItemCellNum;
        int pointY = pointTag / ItemCellNum;
        GameObject blockLocal = getChildByTag(pointX + pointY * 100);
        if (blockLocal != null)
        {
            if (blockLocal.activeSelf)
            {
                preTouchObj = blockLocal;
                return;
            }
        }

        // Otherwise the cell may be the hidden second cell of a block starting one cell earlier: a
        // visible "200" or "500" to the left, or a visible "210" above.
        if (pointX >= 0)
        {

            blockLocal = getChildByTag(pointX + pointY * 100 - 1);
            if (blockLocal != null)
            {
                if (blockLocal.activeSelf)
                {
                    string blockName = blockLocal.GetComponent<GameBlock>().GetBlockName();
                    if ((blockName == "200") || (blockName == "500"))
                    {
                        preTouchObj = blockLocal;
                        return;
                    }
                }
            }

        }

        if (pointY < ItemCellNum)
        {

            blockLocal = getChildByTag(pointX + (pointY - 1) * 100);
            if (blockLocal != null)
            {
                if (blockLocal.activeSelf)
                {
                    string blockName = blockLocal.GetComponent<GameBlock>().GetBlockName();
                    if (blockName == "210")
                    {
                        preTouchObj = blockLocal;
                        return;
                    }
                }
            }
        }

        preTouchObj = null;
    }
    //检测节点 格子是否坑滑动
    bool CheckCellIsNull(int PointX, int PointY, int toTrun)
    {
        // A cell is taken when a visible block starts in it, or when the second cell of a
        // neighbour covers it: a visible non-"210" block to the left or a visible "210" above.
        GameObject blockLocal = getChildByTag(PointX + PointY * 100);
        if (blockLocal != null)
        {
            if (blockLocal.activeSelf)
            {
                return false;
            }
        }
        // Turn 1 leaves out the check above and turn 4 the check to the left. These turns move
        // toward larger PointY and PointX, where a scanned cell's trailing neighbour can be the
        // moving block itself.
        if (toTrun == 1)
        {
            if (PointX > 0)
            {
                blockLocal = getChildByTag(PointX - 1 + PointY * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() != "210")
                        {
                            return false;
                        }
                    }
                }
            }
        }
        else if (toTrun == 2)
        {
            if (PointY > 0)
            {
                blockLocal = getChildByTag(PointX + (PointY - 1) * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() == "210")
                        {
                            return false;
                        }
                    }
                }
            }
            if (PointX > 0)
            {
                blockLocal = getChildByTag(PointX - 1 + PointY * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() != "210")
                        {
                            return false;
                        }
                    }
                }
            }
        }
        else if (toTrun == 3)
        {
            if (PointX > 0)
            {
                blockLocal = getChildByTag(PointX - 1 + PointY * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() != "210")
                        {
                            return false;
                        }
                    }
                }
            }
            if (PointY > 0)
            {
                blockLocal = getChildByTag(PointX + (PointY - 1) * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() == "210")
                        {
                            return false;
                        }
                    }
                }
            }

        }
        else if (toTrun == 4)
        {
            if (PointY > 0)
            {
                blockLocal = getChildByTag(PointX + (PointY - 1) * 100);
                if (blockLocal != null)
                {
                    if (blockLocal.activeSelf)
                    {
                        GameBlock gblock = blockLocal.GetComponent<GameBlock>();
                        if (gblock.GetBlockName() == "210")
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }
    //选中的元素的终点
    Vector2 GetMovePoint(Vector2 basePoint)
    {
        // jiao = atan(h/w), so (cos, sin) is the on-screen unit direction of a grid axis and
        // ItemCellWidth of length moves one cell, (w/(2n), h/(2n)). Turn 1 goes right-up, 2
        // left-down, 3 right-down and 4 left-up; any other value takes the last case.
        Vector2 nodeSize = GetComponent<RectTransform>().sizeDelta;
        float jiao = Mathf.Atan(nodeSize.y / nodeSize.x);
        Vector2 rPoint = new Vector2(0, 0);
        if (ItemMoveTurn == 1)
        {
            rPoint.x = basePoint.x + ItemMoveLength * Mathf.Cos(jiao);
            rPoint.y = basePoint.y + ItemMoveLength * Mathf.Sin(jiao);
        }
        else if (ItemMoveTurn == 2)
        {
            rPoint.x = basePoint.x - ItemMoveLength * Mathf.Cos(jiao);
            rPoint.y = basePoint.y - ItemMoveLength * Mathf.Sin(jiao);
        }
        else if (ItemMoveTurn == 3)
        {
            rPoint.x = basePoint.x + ItemMoveLength * Mathf.Cos(jiao);
            rPoint.y = basePoint.y - ItemMoveLength * Mathf.Sin(jiao);
        }
        else
        {
            rPoint.x = basePoint.x - ItemMoveLength * Mathf.Cos(jiao);
            rPoint.y = basePoint.y + ItemMoveLength * Mathf.Sin(jiao);
        }
        return rPoint;
    }

    IEnumerator ShowGameOver()
    {
        // Drops the hint and stops input before the animation.
        nodeHelpString = null;
        if (nodeShowArrow)
        {
            Destroy(nodeShowArrow);
        }
        nodeShowArrow = null;
        gameState = 0;
        yield return new WaitForSeconds(0.5f);
        Vector2 blockSize = GetComponent<RectTransform>().sizeDelta;
        float radinaSu = Mathf.Atan(blockSize.y / blockSize.x);
        // lineWidth / ItemCellNum is ItemCellWidth again, so jumpHeight is one cell side times the
        // rabbit's x scale.
        float lineWidth = ItemCellWidth * ItemCellNum;
        Vector2 jumpPoint1 = new Vector2(0, 0);
        // First jump offset: one cell's horizontal span to the left and twice its vertical span
        // up, not scaled by the rabbit's scale.
        jumpPoint1.x = -ItemCellWidth * Mathf.Cos(radinaSu);
        jumpPoint1.y = ItemCellWidth * Mathf.Sin(radinaSu) * 2;
        NodeJumpAction actionJumpRabbit = nodeJumpRabbit.GetComponent<NodeJumpAction>();
        // Taken off the boat so the jumps are not tied to the boat's transform.
        nodeJumpRabbit.transform.SetParent(nodeWaitRabbit.transform.parent);

        float nodeScale = nodeJumpRabbit.transform.localScale.x;
        float jumpHeight = lineWidth / ItemCellNum*nodeScale;
        //第一次跳
        StartCoroutine(KeppRabbitJump(actionJumpRabbit, 0.2f, jumpPoint1, jumpHeight, 0, () =>
        {
            Debug.Log("jump first time");
            Vector2 endJumpPoint = new Vector2(0, 0);
            // The three later jumps share this offset, 0.8/3 and 1.6/3 of the cell's spans times
            // the rabbit's scale. Each step starts from the previous jump's callback, so the order
            // is fixed: flip the waiting rabbit, then a sound before jumps two to four and after
            // the last, then flip the jumping rabbit and start the end effect.
            endJumpPoint.x = -ItemCellWidth * Mathf.Cos(radinaSu) * 0.8f / 3 * nodeScale;
            endJumpPoint.y = ItemCellWidth * Mathf.Sin(radinaSu) * 1.6f / 3 * nodeScale;

            nodeWaitRabbit.transform.localRotation = Quaternion.Euler(180, 0, 180);
            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Jump();
            StartCoroutine(KeppRabbitJump(actionJumpRabbit, 0.2f, endJumpPoint, jumpHeight, 0, () =>
            {
                GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Jump();
                StartCoroutine(KeppRabbitJump(actionJumpRabbit, 0.2f, endJumpPoint, jumpHeight, 0, () =>
                {
                    GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Jump();
                   StartCoroutine( KeppRabbitJump(actionJumpRabbit, 0.2f, endJumpPoint, jumpHeight, 0,()=> 
                   {
                       GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Jump();
                       nodeJumpRabbit.transform.localRotation = Quaternion.Euler(180, 0, 180);
                       StartCoroutine(ShowTheEndInfo());
                   }));
                }));
            }));
        }));
    }

    IEnumerator KeppRabbitJump(NodeJumpAction JumpNode, float jumpTime, Vector2 jumpPoint, float jumpHeight, float WaitTime, System.Action callBack)
    {
        // Waits WaitTime (0 in every call here) and hands the jump to NodeJumpAction; callBack
        // runs only when ToJumpPoint invokes its own callback.
        yield return new WaitForSeconds(WaitTime);
        JumpNode.ToJumpPoint(jumpTime, jumpPoint, jumpHeight, () =>
        {
            callBack();
        });
    }

    IEnumerator ShowTheEndInfo()
    {
        // Plays the particles for one second, then asks a parent to show the end layer;
        // DontRequireReceiver means no error if none handles it.
        ParticleSystem nodePart = nodeShowLoveParticle.GetComponent<ParticleSystem>();
        nodePart.Play();
        yield return new WaitForSeconds(1f);
        nodePart.Stop();
        SendMessageUpwards("ShowGameEndLayer",SendMessageOptions.DontRequireReceiver);
    }

    void ShowHelpArrow(String HelpStr)
    {
        // Replaces any hint and arrow with a fresh arrow for HelpStr's first entry; it is created
        // inactive and ShowArrow turns it on once placed.
        nodeHelpString = HelpStr;
        if (nodeShowArrow)
        {
            Destroy(nodeShowArrow);
        }
        nodeShowArrow = Instantiate(helpArrow, transform);
        nodeShowArrow.SetActive(false);
        ShowArrow();
    }

    void ShowArrow()
    {
        // Reads only the first entry; each field is one digit, so coordinates and counts run 0 to
        // 9, and char 1 is never read.
        String directString = nodeHelpString.Substring(0, 1);
        string numString = nodeHelpString.Substring(2, 1);
        string beginPoint = nodeHelpString.Substring(3, 2);
        string endPoint = nodeHelpString.Substring(5, 2);
        int startX = int.Parse(beginPoint.Substring(0, 1));
        int startY = int.Parse(beginPoint.Substring(1, 1));
        int endX = int.Parse(endPoint.Substring(0, 1));
        int endY = int.Parse(endPoint.Substring(1, 1));
        nodeShowArrow.SetActive(true);
        Vector2 nodeSize = GetComponent<RectTransform>().rect.size;
        RectTransform arrowRr = nodeShowArrow.GetComponent<RectTransform>();
        // Left-edge pivot so the arrow grows from its anchor along its rotation: count cells long,
        // a third of a cell thick.
        arrowRr.pivot = new Vector2(0, 0.5f);
        Vector2 arrowPort = new Vector2(0, 0);
        arrowRr.sizeDelta = new Vector2(ItemCellWidth * int.Parse(numString), ItemCellWidth / 3);
        //横向
        if ((directString == (int)GameBlockType.Block_Heng + "") || (directString == (int)GameBlockType.Block_boat + ""))
        {
            // angleDu is the screen slope of the grid axes. Toward smaller PointX the arrow points
            // right-down (-angleDu) from the start cell; toward larger PointX, left-up (180 -
            // angleDu) from the second cell, so it always starts at the block's leading cell.
            float jiao = Mathf.Atan(nodeSize.y / nodeSize.x);
            float angleDu = 180 / (Mathf.PI / jiao);
            Vector2 pdpoint1 = nodePoint[startX + startY * ItemCellNum];
            Vector2 pdpoint2 = nodePoint[startX + 1 + startY * ItemCellNum];
            if (startX > endX)
            {
                arrowRr.localRotation = Quaternion.Euler(0, 0, -angleDu);
                arrowPort = new Vector2(pdpoint1.x, pdpoint1.y);
            }
            else
            {
                arrowRr.localRotation = Quaternion.Euler(0, 0, 180 - angleDu);
                arrowPort = new Vector2(pdpoint2.x, pdpoint2.y);
            }
        }
        //竖向
        else
        {
            // Toward larger PointY the arrow points right-up (angleDu) from the second cell
            // (startY + 1); toward smaller PointY, left-down (angleDu + 180) from the start cell.
            float jiao = Mathf.Atan(nodeSize.y / nodeSize.x);
            float angleDu = 180 / (Mathf.PI / jiao);
            Vector2 pdpoint1 = nodePoint[startX + startY * ItemCellNum];
            Vector2 pdpoint2 = nodePoint[startX + (startY + 1) * ItemCellNum];
            if (startY > endY)
            {
                arrowRr.localRotation = Quaternion.Euler(0, 0, angleDu + 180);
                arrowPort = new Vector2(pdpoint1.x, pdpoint1.y);
            }
            else
            {
                arrowRr.localRotation = Quaternion.Euler(0, 0, angleDu);
                arrowPort = new Vector2(pdpoint2.x, pdpoint2.y);
            }
        }
        arrowRr.anchorMin = arrowPort;
        arrowRr.anchorMax = arrowPort;
    }

    void CheckIsInHints()
    {
        if (preTouchObj == null)
        {
            return;
        }
        if (nodeHelpString == null || nodeHelpString.Length == 0)
        {
            return;
        }

        // While a hint is active only the block tagged with the current entry's start may stay
        // selected; clearing any other makes TouchBegin play the not-selected sound.
        string beginPoint = nodeHelpString.Substring(3, 2);
        int startX = int.Parse(beginPoint.Substring(0, 1));
        int startY = int.Parse(beginPoint.Substring(1, 1));
        GameBlock gblock = preTouchObj.GetComponent<GameBlock>();
        int ptag = gblock.GetBlockTag();
        if (ptag != (startX + startY * 100))
        {
            preTouchObj = null;
        }
    }

    bool CheckNeedShowNext()
    {
        if (nodeHelpString == null || nodeHelpString.Length == 0)
        {
            return false;
        }
        // Consumes the current entry and returns true whenever a hint is active. If the block
        // landed on the entry's end the next entry becomes current; otherwise a new entry from the
        // block's position to the same end goes back in front.
        String directString = nodeHelpString.Substring(0, 1);
        string numString = "0";
        string endPoint = nodeHelpString.Substring(5, 2);
        int endX = int.Parse(endPoint.Substring(0, 1));
        int endY = int.Parse(endPoint.Substring(1, 1));
        // Drops everything through the first comma; with no comma IndexOf gives -1 and the string
        // is kept whole.
        nodeHelpString = nodeHelpString.Substring(nodeHelpString.IndexOf(',') + 1);
        GameBlock gblock = preTouchObj.GetComponent<GameBlock>();
        int p2tag = gblock.GetBlockTag();
        if (p2tag == (endX + endY * 100))
        {
            return true;
        }
        // Example: end (4, 2) and the block now tagged 203 (PointX 3, PointY 2) give num = max(1,
        // 0) = 1 and an entry of the same type with '0' filler, count 1, start 32, end 42.
        // preTouchObj is still set, since TouchEnd clears it only afterwards.
        int num = Mathf.Max(Mathf.Abs((p2tag % 100) - endX), Mathf.Abs((p2tag / 100) - endY));
        string startpoint = (p2tag % 100) + "" + (p2tag / 100);
        string newHelpStr = directString + numString + num + startpoint + endPoint + ",";
        nodeHelpString = newHelpStr + nodeHelpString;
        return true;
    }
}
