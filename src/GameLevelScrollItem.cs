/*
 * Shows one row of the level list. It displays the padded ID and a number of difficulty icons,
 * forwards the layout string to child cells for drawing, and keeps a copy of the level data. When
 * finished levels are shown, it also reveals hearts using the same moves-versus-best rule as the
 * end screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameLevelScrollItem : MonoBehaviour
{
    public GameObject nodeLevelID;
    public GameObject[] nodeLevelImage;
    public GameObject nodeLevelShowLayer;
    private Dictionary<string, string> nodeShowInfo;

    // Use this for initialization
    public void UpdateItemInfo(Dictionary<string, string> itemInfo, bool isShowFinish)
    {
        int tempID = int.Parse(itemInfo["LevelID"]);
        // D4 pads the number with zeros; for example, ID 7 shows as NO.0007.
        nodeLevelID.GetComponent<Text>().text = "NO." + string.Format("{0:D4}", tempID);

        int LevelType = GlobalHandle.Instance.GetLevelType(int.Parse(itemInfo["LevelStep"]));

        // Expects nodeLevelImage to hold at least four entries, and icons with an index below the
        // level type are shown.
        for (int i = 0; i < 4; i++)
        {
            if (i < LevelType)
            {
                nodeLevelImage[i].SetActive(true);
            }
            else
            {
                nodeLevelImage[i].SetActive(false);
            }
        }

        gameObject.BroadcastMessage("UpdateLevelItemCell", itemInfo["LevelInfo"], SendMessageOptions.DontRequireReceiver);

        // Copied so that later edits to the caller's dictionary do not change what a click sends
        // upward.
        nodeShowInfo = new Dictionary<string, string>(itemInfo);

        if (isShowFinish)
        {
            string levelStep = itemInfo["LevelStep"];
            string userStep = itemInfo["UserStep"];
            for (int i = 0; i < 3; i++)
            {

                GameObject testLOve = transform.Find("img_heart0" + (i + 1)).gameObject;
                testLOve.SetActive(true);
                // The first heart is always shown. For example, best 3 with 6 user steps stops
                // after heart one, since 6 > 3 + 2.
                if (int.Parse(userStep) > int.Parse(levelStep) + (1 - i) * 2)
                {
                    break;
                }
            }
        }
    }


    public void BtnClick_SelectItem()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        // The message reaches the list popup and, above it, the scene, which loads this level.
        SendMessageUpwards("HaveSeleLevelToPlay", nodeShowInfo, SendMessageOptions.DontRequireReceiver);
    }
}
