/*
 * Runs the play screen. It restores the current level from PlayerPrefs JSON, or uses a built-in
 * first level, fills the labels and difficulty icons, and broadcasts the layout string to children
 * after the next fixed update. Level changes arrive as messages from child popups:
 * HaveSeleLevelToPlay, EndPlayReplayGame and EndPlayNextGame. The public UserHaveMoveSetp and
 * ShowGameEndLayer count moves and finish a level. Hints are parsed from their own label, and once
 * a hint is used a second one is refused until the level changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.SceneManagement;
using System.Data;

public class GameScene : MonoBehaviour
{

    public Text gameMove;
    public Text gameID;
    public Text moveBest;
    public Text gameHints;

    public GameObject gameLevel;
    public GameObject gameShowEnd;
    public GameObject gameShowLevel;
    public GameObject gameShopLayer;
    public GameObject gameShowTip;
    public GameObject nodeHelpParticle;

    /// <summary>
    /// Holds the current level as string pairs: LevelID, LevelInfo (the layout digits),
    /// LevelAnswer, LevelStep (shown as Best), UserStep, and CurrentStep (the moves in this
    /// attempt). It is saved as JSON under LastPlayInfo.
    /// </summary>
    private Dictionary<string, string> gamePlayInfo;
    /// <summary>
    /// Becomes true once a hint has been paid for and goes false again on a new, replayed or exited
    /// level.
    /// </summary>
    private bool isInHintsGame = false;


    // Use this for initialization
    void Start()
    {
        LoadLastPlayInfo();
        UpdateGameLayer();

        CheckLocalSaveLevel();
    }

    private void LoadLastPlayInfo()
    {
        string playInfoStr = PlayerPrefs.GetString("LastPlayInfo");

        // When no record has been saved yet, this falls back to a built-in level 1 whose best is 2
        // moves.
        if (playInfoStr == string.Empty)
        {
            gamePlayInfo = new Dictionary<string, string>();
            gamePlayInfo.Add("LevelID", "1");
            gamePlayInfo.Add("LevelInfo", "0000553000300000");
            gamePlayInfo.Add("LevelAnswer", "3112122,5420121,");
            gamePlayInfo.Add("LevelStep", "2");
            gamePlayInfo.Add("UserStep", "0");
            gamePlayInfo.Add("CurrentStep", "0");
        }
        else
        {
            gamePlayInfo = JsonMapper.ToObject<Dictionary<string, string>>(playInfoStr);
        }
    }


    private void SavePlayInfo()
    {
        string strGameInfo = JsonMapper.ToJson(gamePlayInfo);
        PlayerPrefs.SetString("LastPlayInfo", strGameInfo);
    }

    //接受选择的游戏
    private void HaveSeleLevelToPlay(Dictionary<string, string> playInfo)
    {
        // Copies the record so the resets below leave the sender's dictionary untouched. The
        // record is saved right away, so a restart resumes this level.
        gamePlayInfo = new Dictionary<string, string>(playInfo);
        gamePlayInfo["UserStep"] = "0";
        gamePlayInfo["CurrentStep"] = "0";
        isInHintsGame = false;
        SavePlayInfo();
        UpdateGameLayer();
    }


    private void UpdateGameLayer()
    {
        gameID.text = "NO." + string.Format("{0:D4}", int.Parse(gamePlayInfo["LevelID"]));
        gameMove.text = "Moves: " + gamePlayInfo["CurrentStep"];
        moveBest.text = "Best: " + gamePlayInfo["LevelStep"];

        HandleSQL.Instance.GetPlayerStar((int Score, int ShowAD) =>
        {
            gameHints.text = "Hints " + Score;
        });


        // Asks children to clear the previous level before new difficulty icons are made and the
        // new layout is broadcast.
        BroadcastMessage("RemoveToReset", null, SendMessageOptions.DontRequireReceiver);

        GameObject gamePanelNode = GameObject.Find("Panel");
        int levelNumber = GlobalHandle.Instance.GetLevelType(int.Parse(gamePlayInfo["LevelStep"]));
        for (int i = 0; i < levelNumber; i++)
        {
            GameObject levelArrow = UnityEngine.Object.Instantiate(gameLevel);

            RectTransform rectTransform = levelArrow.GetComponent<RectTransform>();

            levelArrow.transform.SetParent(gamePanelNode.transform);

            rectTransform.localScale = new Vector3(1, 1, 1);
            rectTransform.localPosition = new Vector3(0, 0, 0);

            rectTransform.offsetMax = new Vector2(0, 0);
            rectTransform.offsetMin = new Vector2(0, 0);

            // Stacks the icons downward from 80% height in steps of 2% at 90% width; for example,
            // the third icon is anchored at (0.9, 0.76).
            rectTransform.anchorMax = new Vector2(0.9f, 0.8f - 0.02f * i);
            rectTransform.anchorMin = new Vector2(0.9f, 0.8f - 0.02f * i);
        }

        // Sends the layout broadcast after the next fixed update instead of in the same call as
        // the reset broadcast.
        StartCoroutine(ResetShowLayer());
    }

    private IEnumerator ResetShowLayer()
    {
        yield return new WaitForFixedUpdate();
        BroadcastMessage("ResetLeveShow", gamePlayInfo["LevelInfo"], SendMessageOptions.DontRequireReceiver);
    }

    private IEnumerator ToShowHelpLayer()
    {
        yield return new WaitForSeconds(0.1f);
        BroadcastMessage("ShowHelpArrow", gamePlayInfo["LevelAnswer"], SendMessageOptions.DontRequireReceiver);
    }

    private void EndPlayReplayGame()
    {
        isInHintsGame = false;
        gamePlayInfo["CurrentStep"] = "0";
        UpdateGameLayer();
    }

    private void EndPlayNextGame()
    {
        isInHintsGame = false;
        // The next level is LevelID + 1, and the callback uses the first entry of the result,
        // which is expected to exist.
        int iNowID = int.Parse(gamePlayInfo["LevelID"]) + 1;

        HandleSQL.Instance.GetLevelDataSave(iNowID, false, (ArrayList list) =>
        {
            Dictionary<string, string> newPlayInfo = list[0] as Dictionary<string, string>;
            gamePlayInfo = new Dictionary<string, string>(newPlayInfo);
            gamePlayInfo["UserStep"] = "0";
            gamePlayInfo["CurrentStep"] = "0";
            Debug.Log(gamePlayInfo["LevelInfo"]);
            SavePlayInfo();
            UpdateGameLayer();
        });

        //广告展示
        string strFullAD = PlayerPrefs.GetString("ShowFullAD");
        // Keeps a count in PlayerPrefs. With no count stored it becomes 1, each later call adds 1,
        // and once it passes 4 a full-screen ad shows and the count goes back to 0. Starting
        // fresh, the ad appears on the sixth call and on every sixth call after that.
        if (strFullAD == string.Empty)
        {
            PlayerPrefs.SetString("ShowFullAD", "1");
        }
        else if (int.Parse(strFullAD) > 4)
        {
            HandleAdmob.Instance.ShowFullScreenAD();
            PlayerPrefs.SetString("ShowFullAD", "0");
        }
        else
        {
            PlayerPrefs.SetString("ShowFullAD", (int.Parse(strFullAD) + 1).ToString());
        }
    }

    public void BtnClick_GameBack()
    {
        isInHintsGame = false;
        // LoadScene takes effect once the current frame ends, so the sound call after it still
        // runs.
        SceneManager.LoadScene("HomeScene");
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    public void BtnClick_GameMore()
    {
        Instantiate(gameShowLevel, transform);
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
    }

    public void BtnClick_GameHints()
    {
        if (isInHintsGame)
        {
            GameObject gameShowTipLayer = Instantiate(gameShowTip, transform);
            GameTipLayer tiplayer = gameShowTipLayer.GetComponent<GameTipLayer>();
            tiplayer.UpdateTipText(GlobalHandle.Instance.GetLanguageByKey("HaveHints"));
            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_NotSelect();
            return;
        }

        // Reads the hint count back from the label: "Hints 12" minus the five-letter prefix leaves
        // " 12", which int.Parse accepts despite the leading space.
        string hintsTime = gameHints.text;
        hintsTime = hintsTime.Substring("Hints".Length);
        // With fewer than 5 hints, the shop opens stretched over Panel and nothing is spent.
        if (int.Parse(hintsTime) < 5)
        {
            //商店的节点

            GameObject gamePanelNode = gameObject.transform.Find("Panel").gameObject;
            GameObject gameShopShowLayer = Instantiate(gameShopLayer);

            RectTransform rectTransform = gameShopShowLayer.GetComponent<RectTransform>();

            gameShopShowLayer.transform.SetParent(gamePanelNode.transform);
            rectTransform.localPosition = new Vector3(0, 0, 0);
            rectTransform.offsetMax = new Vector2(0, 0);
            rectTransform.offsetMin = new Vector2(0, 0);

            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.anchorMin = new Vector2(0, 0);

            rectTransform.localScale = new Vector3(1, 1, 1);

            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        }
        else
        {
            // A paid hint restarts the attempt. The move count resets, the layout is rebuilt, and
            // 0.1 s later the answer string is broadcast for the help arrows.
            HandleSQL.Instance.ToHandleStar(1, 5, this);
            gamePlayInfo["CurrentStep"] = "0";
            UpdateGameLayer();

            nodeHelpParticle.GetComponent<ParticleSystem>().Play();
            isInHintsGame = true;
            StartCoroutine(ToShowHelpLayer());

            GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Hint();
        }
    }

    public void UserHaveMoveSetp()
    {
        // The counter is stored as a string in the record, so it is parsed, incremented and
        // written back. It is not saved to PlayerPrefs here.
        gamePlayInfo["CurrentStep"] = (int.Parse(gamePlayInfo["CurrentStep"]) + 1).ToString();
        gameMove.text = "Moves: " + gamePlayInfo["CurrentStep"];
    }

    public void ShowGameEndLayer()
    {
        GameObject gameEndLayer = Instantiate(gameShowEnd, transform);
        GameEndLayer TagGameEndLayer = gameEndLayer.GetComponent<GameEndLayer>();
        int levelID = int.Parse(gamePlayInfo["LevelID"]);
        int currentNum = int.Parse(gamePlayInfo["CurrentStep"]);
        int bestNum = int.Parse(gamePlayInfo["LevelStep"]);
        // The rating compares this attempt's CurrentStep with LevelStep, after which the finished
        // level is saved and the local level check runs again.
        TagGameEndLayer.UpdateGameEndInfo(currentNum, bestNum);
        HandleSQL.Instance.SaveFinishGameLevel(levelID, currentNum);
        CheckLocalSaveLevel();
    }

    private void CheckLocalSaveLevel()
    {
        HandleSQL.Instance.CheckLevelInGame(this);
    }

    public void UpdateUserInfo()
    {
        HandleSQL.Instance.GetPlayerStar((int Score, int ShowAD) =>
        {
            gameHints.text = "Hints "+  Score;
            // A ShowAD value of 1 shows the banner, and any other value removes it.
            if(ShowAD == 1)
            {
                HandleAdmob.Instance.ShowBannerAD();
            }
            else
            {
                HandleAdmob.Instance.RemoveBannerAD();
            }
            
        });
    }
}
