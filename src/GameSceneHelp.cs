/*
 * Runs the game scene for a two-stage guided level. It keeps the current level's data in a string
 * dictionary, writes it to the labels, and broadcasts the layout and answer strings to child
 * components that draw the board and the hint arrows. The first layout is hard-coded in Start.
 * Winning it swaps in a second hard-coded layout after one second. Winning that one reloads the
 * scene after one second. The dictionary must be filled before any display or hint call, because
 * every access uses the indexer.
 */
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class GameSceneHelp : MonoBehaviour
{
    //游戏底部显示 Step/Setp/Hints
    public Text gameMove;
    public Text gameID;
    public Text moveBest;
    public Text gameHints;

    //4个最外层显示Layer
    public GameObject gameLevel;
    public GameObject gameShowEnd;
    public GameObject gameShowLevel;
    public GameObject gameShopLayer;
    public GameObject gameShowTip;
    public GameObject nodeHelpParticle;

    //游戏中的本局信息
    Dictionary<string, string> gamePlayInfo;
    public Text hintsTextShow;

    private void Start()
    {
        // LoadLastPlayInfo must run first: UpdateGameLayer and BtnClick_GameHints both index
        // gamePlayInfo and would throw on an empty or null dictionary.
        LoadLastPlayInfo();
        UpdateGameLayer();
        CheckLocalSaveLevel();
        BtnClick_GameHints();
        hintsTextShow.text = GlobalHandle.Instance.GetLanguageByKey("TipInfo");
    }

    /**
     * 读取上次游戏信息
     */
    void LoadLastPlayInfo()
    {
        // All six keys are read later through the indexer, so leaving any of them out causes a
        // KeyNotFoundException on the next refresh. Counters are stored as decimal strings and
        // parsed wherever they are used.
        gamePlayInfo = new Dictionary<string, string>();
        gamePlayInfo.Add("LevelID", "1");
        gamePlayInfo.Add("LevelInfo", "0000550000000000");
        gamePlayInfo.Add("LevelAnswer", "5420121,");
        gamePlayInfo.Add("LevelStep", "1");
        gamePlayInfo.Add("UserStep", "0");
        gamePlayInfo.Add("CurrentStep", "0");
    }

    void SavePlayInfo()
    {
        // The whole dictionary is serialised as one JSON object and stored in PlayerPrefs under
        // "LastPlayInfo", replacing any earlier value.
        string jsonSave = JsonMapper.ToJson(gamePlayInfo);
        PlayerPrefs.SetString("LastPlayInfo", jsonSave);
    }

    /**
     * 跳转到某一关游戏
     */
    private void HaveSeleLevelToPlay(Dictionary<string, string> playInfo)
    {
        // The incoming dictionary is copied, so resetting the counters below leaves the caller's
        // dictionary unchanged.
        gamePlayInfo = new Dictionary<string, string>(playInfo);
        gamePlayInfo["UserStep"] = "0";
        gamePlayInfo["CurrentStep"] = "0";
        SavePlayInfo();
        UpdateGameLayer();
    }

    /**
     * 更新游戏界面显示情况
     */
    void UpdateGameLayer()
    {
        // LevelID is padded to four digits, so "1" displays as "NO.0001". A non-numeric ID makes
        // int.Parse throw.
        gameID.text = "NO." + string.Format("{0:D4}", int.Parse(gamePlayInfo["LevelID"]));
        gameMove.text = "Moves: " + gamePlayInfo["CurrentStep"];
        moveBest.text = "Best: " + gamePlayInfo["LevelStep"];

        // Only Score is used here. The hints label changes whenever HandleSQL calls back, which
        // may happen after the other labels are set.
        HandleSQL.Instance.GetPlayerStar( (Score,ShowAD) => {
            gameHints.text = "Hints " + Score;
        } );
        // BroadcastMessage is synchronous, so every receiver handles RemoveToReset before
        // ResetLeveShow delivers the new LevelInfo string.
        BroadcastMessage("RemoveToReset", null, SendMessageOptions.DontRequireReceiver);
        BroadcastMessage("ResetLeveShow", gamePlayInfo["LevelInfo"], SendMessageOptions.DontRequireReceiver);
    }

    /**
     * 结束游戏更新界面
     */
    void EndPlayReplayGame()
    {
        // Only the move counter is reset. The level data stays as it is and is drawn again.
        gamePlayInfo["CurrentStep"] = "0";
        UpdateGameLayer();
    }

    void EndPlayNextGame()
    {
        gamePlayInfo["CurrentStep"] = "0";
        UpdateGameLayer();
    }


    /// <summary>
    /// 点击事件 点击游戏左上角回到首页
    /// </summary>
    public void BtnClick_GameBack()
    {
        // An active object tagged "Sound" that carries a HandleSound component must exist, or this
        // line throws.
        GameObject.FindWithTag("Sound").GetComponent<HandleSound>().Sound_Btn();
        SceneManager.LoadScene("HomeScene");
    }

    public void BtnClick_GameMore()
    {
        // The level-selection prefab is created as a child of this object, so it receives this
        // object's BroadcastMessage calls as well.
        Instantiate(gameShowLevel, transform);
    }

    /** 点击事件 添加提示箭头 */
    public void BtnClick_GameHints()
    {
        BroadcastMessage("ShowHelpArrow",  gamePlayInfo["LevelAnswer"], SendMessageOptions.DontRequireReceiver);
    }

    /** 操作玩家增加步数 */
    public void UserHaveMoveSetp()
    {
        // The counter is parsed, incremented and stored back as a string, so "3" becomes "4". Only
        // the moves label is refreshed, and nothing is saved here.
        gamePlayInfo["CurrentStep"] = (int.Parse(gamePlayInfo["CurrentStep"]) + 1).ToString();
        gameMove.text = "Moves: " + gamePlayInfo["CurrentStep"];
    }



    /** 显示游戏胜利界面 */
    public void ShowGameEndLayer()
    {
        // LevelStep "2" marks the second stage, which ShowNexSetp loads. Any other value counts as
        // the first stage.
        if (gamePlayInfo["LevelStep"] == "2")
        {
            GameObject newLayer = Instantiate(gameShowTip, transform);
            newLayer.GetComponent<GameTipLayer>().UpdateTipText(GlobalHandle.Instance.GetLanguageByKey("OverFirstIn"));
            // StartCoroutine is given the method name as a string, so renaming JustPlayGame or
            // ShowNexSetp silently stops this step.
            StartCoroutine("JustPlayGame");
        }
        else
        {
            GameObject newLayer = Instantiate(gameShowTip, transform);
            newLayer.GetComponent<GameTipLayer>().UpdateTipText(GlobalHandle.Instance.GetLanguageByKey("FinishFirstIn"));

            StartCoroutine("ShowNexSetp");
        }

    }

    IEnumerator ShowNexSetp()
    {
        yield return new WaitForSeconds(1f);
        // The dictionary is replaced, not edited. LevelStep becomes "2", so the next win takes the
        // first branch of ShowGameEndLayer.
        gamePlayInfo = new Dictionary<string, string>();
        gamePlayInfo.Add("LevelID", "1");
        gamePlayInfo.Add("LevelInfo", "0000550300032200");
        gamePlayInfo.Add("LevelAnswer", "3113132,5420121,,");
        gamePlayInfo.Add("LevelStep", "2");
        gamePlayInfo.Add("UserStep", "0");
        gamePlayInfo.Add("CurrentStep", "0");

        UpdateGameLayer();

        // Hint arrows are shown again for the new layout once the board has been rebuilt.
        BtnClick_GameHints();
    }


    IEnumerator JustPlayGame()
    {
        yield return new WaitForSeconds(1f);
        // Reloading the scene runs Start again, which seeds the first layout once more.
        SceneManager.LoadScene("GameScene");
    }


    /** 从本地数据库查到关卡的记录 */
    void CheckLocalSaveLevel()
    {
        // This component is passed in so HandleSQL can reach it with the stored level record.
        HandleSQL.Instance.CheckLevelInGame(this);
    }
}
