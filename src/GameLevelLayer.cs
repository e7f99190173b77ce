/*
 * Shows the level-list popup and fills it with one scroll item for each entry HandleSQL returns.
 * The two tab buttons set showFinishList to 0 or -1 and disable the active tab's button, and a
 * toggle gives the ordering flag passed as the second argument. Every change broadcasts
 * RemoveScrollItemInList to the current items and refills the list after the frame ends. Choosing
 * an item closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameLevelLayer : MonoBehaviour
{
    public GameObject nodeScrollContent;
    public GameObject scrollItem;
    public GameObject btnListRank;
    public GameObject btnFinishRank;
    public GameObject btnRankOrder;
    /// <summary>
    /// Holds 0 for the default tab and -1 for the finish tab. It is passed to HandleSQL as the
    /// filter and compared with -1 to decide whether items show hearts.
    /// </summary>
    private int showFinishList;

    // Use this for initialization
    void Start()
    {
        btnFinishRank.GetComponent<Button>().interactable = true;
        btnListRank.GetComponent<Button>().interactable = false;

        HandleSQL.Instance.GetLevelDataSave(showFinishList, false, (ArrayList list) =>
        {
            UpdateScroll(list);
        });
    }

    private void UpdateScroll(ArrayList list)
    {
        for (int i = 0; i < list.Count; i++)
        {


            Dictionary<string, string> item = list[i] as Dictionary<string, string>;
            // An empty dictionary stops the fill, so no entry after it is shown.
            if (item.Count == 0)
            {
                return;
            }

            GameObject scrollObj = Instantiate(scrollItem, nodeScrollContent.transform);
            GameLevelScrollItem scrollItemTag = scrollObj.GetComponent<GameLevelScrollItem>();

            scrollItemTag.UpdateItemInfo(item, showFinishList == -1);

        }

    }

    public void BtnClick_Close()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        Destroy(gameObject);
    }

    /// <summary>
    /// Receives the message a chosen item sends upward; here it only plays a sound and closes.
    /// Because the popup is created under GameScene's transform, GameScene's method of the same
    /// name receives the message too and loads the level.
    /// </summary>
    public void HaveSeleLevelToPlay(Dictionary<string, string> playInfo)
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        Destroy(gameObject);
    }

    public void BtnClick_SelectNotFinish()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        btnFinishRank.GetComponent<Button>().interactable = true;
        btnListRank.GetComponent<Button>().interactable = false;
        showFinishList = 0;
        // DontRequireReceiver stops Unity from logging an error when the list has no items to
        // receive the broadcast.
        BroadcastMessage("RemoveScrollItemInList", null, SendMessageOptions.DontRequireReceiver);
        StartCoroutine(CallFreashList());
    }

    public void BtnClick_SelectFinish()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        btnFinishRank.GetComponent<Button>().interactable = false;
        btnListRank.GetComponent<Button>().interactable = true;
        showFinishList = -1;
        BroadcastMessage("RemoveScrollItemInList", null, SendMessageOptions.DontRequireReceiver);
        StartCoroutine(CallFreashList());
    }

    public void BtnClick_RandOrder()
    {
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        GameObject backGround = btnRankOrder.transform.Find("Background").gameObject;

        // The toggle's background turns transparent when it is on and opaque white when it is off.
        if (btnRankOrder.GetComponent<Toggle>().isOn)
        {
            backGround.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }
        else
        {
            backGround.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
        
        BroadcastMessage("RemoveScrollItemInList", null, SendMessageOptions.DontRequireReceiver);
        StartCoroutine(CallFreashList());
    }
    

    /// <summary>
    /// Waits until the end of the frame before asking for new data, so the removal broadcast is
    /// processed before new items are added. The toggle state is read at that point as the ordering
    /// flag.
    /// </summary>
    private IEnumerator CallFreashList()
    {
        yield return new WaitForEndOfFrame();
        bool OrderTime = btnRankOrder.GetComponent<Toggle>().isOn;
        HandleSQL.Instance.GetLevelDataSave(showFinishList, OrderTime, (ArrayList list) =>
        {
            UpdateScroll(list);
        });
    }
    
}
