/*
 * Drives the home screen. On start it makes sure a sound object exists, registers ads and in-app
 * products, shows the hint count and banner from the local store, then logs in to the server. The
 * login reply is saved through HandleSQL before the display is refreshed and pending star spends
 * are resent. The buttons share, rate, open the shop, or move to the help or game scene, each
 * playing the button sound from the object tagged Sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HomeScene : MonoBehaviour
{
    public Text HintsNum;
    public GameObject objShopLayer;
    public GameObject objGameName;
    public GameObject gameSoundHandle;

    void Start()
    {
        // The prefab is instantiated under the parent only when nothing tagged Sound is found, and
        // every button handler below looks that object up.
        GameObject soundHandle = GameObject.FindWithTag("Sound");
        if (soundHandle == null)
        {
            Instantiate(gameSoundHandle, transform.parent);
        }
        HandleAdmob.Instance.RegAdmob();
        // Product ids go in two lists: consumable ones can be bought again, while the
        // non-consumable one is bought once.
        List<string> consumeList = new List<string>();
        consumeList.Add("com.alvibex.gamestar100");
        List<string> nonConsumeList = new List<string>();
        nonConsumeList.Add("com.alvibex.notad");
        HandlePurchase.Instance.RegPurchaseWithID(consumeList, nonConsumeList);
       objGameName.GetComponent<Text>().text = GlobalHandle.Instance.GetLanguageByKey("GameName");
        // Shows the locally stored balance straight away; the login reply refreshes it again.
        HandleSQL.Instance.GetPlayerStar((int Score,int ShowAD)=> {
            HintsNum.text = "Hints " + Score;
            if (ShowAD == 1)
            {
                HandleAdmob.Instance.ShowBannerAD();
            }
            else
            {
                HandleAdmob.Instance.RemoveBannerAD();
            }
        });
        WebRequestLogin();
    }

    /// <summary>
    /// Re-reads the stored balance and ad flag and applies them, the same way Start and the login
    /// reply do.
    /// </summary>
    public void UpdateUserInfo()
    {
        HandleSQL.Instance.GetPlayerStar((int Score, int ShowAD) => {
            HintsNum.text = "Hints " + Score;
            if (ShowAD == 1)
            {
                HandleAdmob.Instance.ShowBannerAD();
            }
            else
            {
                HandleAdmob.Instance.RemoveBannerAD();
            }
        });
    }

    public void BtnClick_Share()
    {
        StartCoroutine(GlobalHandle.Instance.CallToShare());
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    public void BtnClick_RateApp()
    {
        // The market scheme opens the store page for this app, using the application identifier as
        // its id.
        Application.OpenURL("market://details?id=" + Application.identifier);
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    public void BtnClick_ShowShop()
    {
        GameObject Canvas = GameObject.Find("Panel");
        GameObject shopLayer = Instantiate(objShopLayer);
        RectTransform tmpRectTransform = shopLayer.GetComponent<RectTransform>();
        // SetParent keeps the world transform by default, so the anchors and zero offsets then
        // stretch the shop over the whole panel, and the scale is reset to 1.
        shopLayer.transform.SetParent(Canvas.transform);
        tmpRectTransform.offsetMax = new Vector2(0, 0);
        tmpRectTransform.offsetMin = new Vector2(0, 0);
        tmpRectTransform.anchorMax = new Vector2(1, 1);
        tmpRectTransform.anchorMin = new Vector2(0, 0);
        tmpRectTransform.localScale = new Vector3(1, 1, 1);

        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    public void BtnClick_GameHelp()
    {
        SceneManager.LoadScene("GameSceneHelp");
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    //对游戏页面的访问
    public void BtnClick_TapGameBegin()
    {
        // GetString returns an empty string for a missing key, so the very first tap goes to the
        // help scene and sets the key; later taps go to the game scene.
        string firstPlay = PlayerPrefs.GetString("HavePlay");
        if (firstPlay == null || firstPlay.Length == 0)
        {
            SceneManager.LoadScene("GameSceneHelp");
            PlayerPrefs.SetString("HavePlay", "InGame");
        }
        else
        {
            SceneManager.LoadScene("GameScene");
        }

        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    /// <summary>
    /// Only EndCode 0 is handled. A State of "0" saves HelpStar, ShowAD and UserID, and UserID is
    /// also kept in PlayerPrefs. Other states skip the save but still refresh the display and call
    /// ToHandleStar with code 0, which resends any spend left pending by earlier failed posts.
    /// </summary>
    public void WebRequestLogin()
    {
        Dictionary<string, string> webData = new Dictionary<string, string>();
        webData.Add("DeviceName", SystemInfo.deviceName);
        webData.Add("UID", SystemInfo.deviceUniqueIdentifier);
        webData.Add("DeviceType", "2");
        StartCoroutine(GlobalHandle.Instance.WebPostRequest("LoginGame.php", webData, SystemInfo.deviceUniqueIdentifier, (int EndCode, string WebStr) =>
        {
            Debug.LogFormat("Web Back:{0},{1}",EndCode, WebStr);
            if (EndCode == 0)
            {
                LitJson.JsonData webReturn  = LitJson.JsonMapper.ToObject(WebStr);
                if (webReturn["State"].ToString() == "0")
                {
                    webReturn = webReturn["data"];
                    string userID = webReturn["UserID"].ToString();
                    PlayerPrefs.SetString("UserID", userID);
                    HandleSQL.Instance.SaveWebStar(int.Parse(webReturn["HelpStar"].ToString()), int.Parse(webReturn["ShowAD"].ToString()), int.Parse(webReturn["UserID"].ToString()));
                }
                HandleSQL.Instance.GetPlayerStar((int Score, int ShowAD) => {
                    HintsNum.text = "Hints " + Score;
                    if (ShowAD == 1)
                    {
                        HandleAdmob.Instance.ShowBannerAD();
                    }
                    else
                    {
                        HandleAdmob.Instance.RemoveBannerAD();
                    }
                });
                HandleSQL.Instance.ToHandleStar(0, 0, this);
            }
        }));
    }
}
