/*
 * Drives a shop panel that shows store prices and, on a button press, starts a rewarded ad, a
 * product purchase or a purchase restore. Each path first asks the server for a random key through
 * RequestRankKey, keeping the reply in RandKeyBack. PruchaseToWebCheck later sends that key to the
 * server together with the store's result string or "WatchAD". On a successful check the returned
 * user ID and star and ad values are saved locally, ancestors are told to refresh user info, and a
 * success tip appears. Purchase and restore also create a load overlay, showWait, which is
 * destroyed when the flow ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class ShopLayer : MonoBehaviour
{
    public GameObject gameShowTip;
    public GameObject gameShowLoad;

    public Text txtStar100;
    public Text notAdShow;

    GameObject showWait;
    private string RandKeyBack = string.Empty;

    void Start()
    {
        // A price is shown only when the store returns a non-empty string; otherwise the label
        // keeps its scene text.
        if (HandlePurchase.Instance.GetProductPrice("com.alvibex.gamestar100").Length > 0)
        {
            txtStar100.text = HandlePurchase.Instance.GetProductPrice("com.alvibex.gamestar100") + " (100)";
        }

        if (HandlePurchase.Instance.GetProductPrice("com.alvibex.notad").Length > 0)
        {
            notAdShow.text = HandlePurchase.Instance.GetProductPrice("com.alvibex.notad");
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// ClickItem picks the action: 1 rewarded ad, 2 the 100-star product, 3 the no-ad product, 4
    /// restore. Any other value only plays the click sound.
    /// </summary>
    public void BtnClick_Buy(int ClickItem)
    {
        GameObject.FindGameObjectWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        if (ClickItem == 1)
        {
            RequestRankKey("WatchAD");
            // The reward callback sends "WatchAD" as the check string. A false return means no ad
            // could be shown, so a tip appears instead. This path creates no wait overlay.
            bool isHaveAD = HandleAdmob.Instance.ShowRewardAD(() =>
            {
                PruchaseToWebCheck("WatchAD");
            }
            , this);

            if (!isHaveAD)
            {
                GameObject shopTip = Instantiate(gameShowTip, transform);
                GameTipLayer inTip = shopTip.GetComponent<GameTipLayer>();
                inTip.UpdateTipText(GlobalHandle.Instance.GetLanguageByKey("NOWatchAD"));
            }

        }
        else if (ClickItem == 2)
        {
            // The overlay stays up until ShopPruchaseEndBack or the server check destroys it.
            showWait = Instantiate(gameShowLoad, transform);
            RequestRankKey("com.alvibex.gamestar100");

            HandlePurchase.Instance.BuyProductWithID("com.alvibex.gamestar100", delegate (string back)
            {
                ShopPruchaseEndBack(back);
            });
        }
        else if (ClickItem == 3)
        {
            showWait = Instantiate(gameShowLoad, transform);
            RequestRankKey("com.alvibex.notad");

            HandlePurchase.Instance.BuyProductWithID("com.alvibex.notad", delegate (string back)
            {
                ShopPruchaseEndBack(back);
            });

        }
        else if (ClickItem == 4)
        {
            showWait = Instantiate(gameShowLoad, transform);
            RequestRankKey("com.alvibex.notad");

            // The restore result goes through the same end handler and server check as a purchase.
            HandlePurchase.Instance.RestorePurchases(delegate (string back)
            {
                ShopPruchaseEndBack(back);
            });
        }
    }

    public void BtnClick_Close()
    {
        GameObject.FindGameObjectWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// An empty string means the store flow failed, so only the overlay is removed. Any other
    /// string is forwarded as the Check field.
    /// </summary>
    public void ShopPruchaseEndBack(string CheckStr)
    {
        if (CheckStr.Length == 0)
        {
            //fail                      
            Destroy(showWait);
            return;
        }
        PruchaseToWebCheck(CheckStr);
    }

    /// <summary>
    /// Only EndCode 0 stores the reply. Any other code leaves RandKeyBack unchanged, so the next
    /// check sends the previous or empty key.
    /// </summary>
    private void RequestRankKey(string key)
    {
        string UserIDStr = PlayerPrefs.GetString("UserID");

        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("UserID", UserIDStr);
        dic.Add("DeviceType", "2");
        dic.Add("RandWord", key);
        StartCoroutine(GlobalHandle.Instance.WebPostRequest("getRandKey.php", dic, UserIDStr + key, (EndCode, WebStr) =>
        {
            Debug.LogFormat("Web Back:{0}", EndCode);
            if (EndCode == 0)
            {
                RandKeyBack = WebStr;
            }

        }));
    }

    /// <summary>
    /// Posts the user ID, device type, check string, device identifier and the last random key.
    /// </summary>
    void PruchaseToWebCheck(string CheckID)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        string UserIDStr = PlayerPrefs.GetString("UserID");
        dic.Add("UserID", UserIDStr);
        dic.Add("DeviceType", "2");
        dic.Add("Check", CheckID);
        dic.Add("DeviceID", SystemInfo.deviceUniqueIdentifier);
        dic.Add("RandKey", RandKeyBack);

        StartCoroutine(GlobalHandle.Instance.WebPostRequest("PruchaseCheck.php", dic, UserIDStr + CheckID, (EndCode, WebStr) =>
        {
            Debug.LogFormat("PruchaseCheck:{0},{1}", EndCode, WebStr);
            // A failed request only closes the wait overlay.
            if (EndCode == 1)
            {
                Destroy(showWait);
                return;
            }
            // Every EndCode other than 1 is parsed as JSON, and State "0" marks success.
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(WebStr);

            if (jd["State"].ToString() == "0")
            {
                jd = jd["data"];
                //update sql
                UserIDStr = jd["UserID"].ToString();
                PlayerPrefs.SetString("UserID", UserIDStr);
                HandleSQL.Instance.SaveWebStar(
                    int.Parse(jd["HelpStar"].ToString()),
                    int.Parse(jd["ShowAD"].ToString()),
                    int.Parse(jd["UserID"].ToString())
                    );

                // DontRequireReceiver means no error is raised when no ancestor handles
                // UpdateUserInfo.
                SendMessageUpwards("UpdateUserInfo", null, SendMessageOptions.DontRequireReceiver);

                GameObject shopTip = Instantiate(gameShowTip, transform);
                GameTipLayer inTip = shopTip.GetComponent<GameTipLayer>();
                inTip.UpdateTipText(GlobalHandle.Instance.GetLanguageByKey("BuySuccess"));

            }
            // Reached both on success and on any State other than "0".
            Destroy(showWait);

        }));
    }
}
