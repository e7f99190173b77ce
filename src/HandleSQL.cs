/*
 * Keeps the player's hint stars and the level list in a local SQLite store and reconciles both
 * with the game server. A single shared instance creates the Userinfo and LockMe tables when they
 * are missing. Every query goes through GlobalHandle.Instance.ExeSQL, whose callback receives rows
 * as string dictionaries, and the code treats an empty first dictionary as no row. Userinfo holds
 * one row (UserSaveID 1): GameStar is the server's total, TakeStar is the spends not yet
 * confirmed, and the shown balance is their difference. Spends are posted to GameSpend.php and,
 * once confirmed, taken out of both columns; levels are fetched from RequestLevelInfo.php when few
 * unplayed ones remain.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class HandleSQL
{
    #region 单例模式
    /// <summary>
    /// Built on first use of the class, so the constructor's table checks are issued before any
    /// other query from this class.
    /// </summary>
    private static readonly HandleSQL _instance = new HandleSQL();
    public static HandleSQL Instance => _instance;
    private HandleSQL()
    {
        InitHandleSQL();
    }
    #endregion

    private void InitHandleSQL()
    {
        // Counts sqlite_master entries with this table name: 0 means the table is missing and must
        // be created.
        string strSql = "Select count(*) from sqlite_master where type = 'table' and name = 'Userinfo' ";
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            Dictionary<string, string> backDic = (Dictionary<string, string>)backList[0];
            if (backDic["count(*)"] == "0")
            {
                strSql = "CREATE TABLE Userinfo ( UserSaveID INT PRIMARY KEY, UserID int,ShowAD int ,GameStar int, TakeStar int );";
                GlobalHandle.Instance.ExeSQL(strSql, null);
            }
        });

        strSql = "Select count(*) from sqlite_master where type = 'table' and name = 'LockMe'";
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            Dictionary<string, string> backDic = (Dictionary<string, string>)backList[0];
            if (backDic["count(*)"] == "0")
            {
                // One row per level: UserStep 0 with isFinish 0 marks a level not yet solved, and
                // FinishTime holds the seconds value written by SaveFinishGameLevel.
                strSql = "CREATE TABLE LockMe (LevelID INT PRIMARY KEY,LevelInfo varchar(200) ,LevelAnswer varchar(2000),LevelStep int, LevelOut int, UserStep int,isFinish int,FinishTime long);";
                GlobalHandle.Instance.ExeSQL(strSql, null);
            }
        });
    }

    /// <summary>
    /// Reports the spendable hint count and the ad flag. With no saved row it reports the
    /// new-install values 15 and 1 (ads on). Otherwise the count is GameStar minus TakeStar, so
    /// spends still awaiting the server already lower it, e.g. GameStar 20 and TakeStar 3 give 17.
    /// </summary>
    public void GetPlayerStar(Action<int, int> callBack)
    {
        string strSql = "Select ShowAD,GameStar,TakeStar from Userinfo where UserSaveID = 1";
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            Dictionary<string, string> backDic = (Dictionary<string, string>)backList[0];
            if (backDic.Count == 0)
            {
                callBack(15, 1);
                return;
            }

            int gameStar = int.Parse(backDic["GameStar"]);
            int showAD = int.Parse(backDic["ShowAD"]);
            int takeStar = int.Parse(backDic["TakeStar"]);

            callBack(gameStar - takeStar, showAD);
        });
    }

    /// <summary>
    /// HandleCode 0 resends any pending TakeStar total, 1 records a new spend of Star locally and
    /// posts it, and 2 applies a server-confirmed spend by taking Star off both TakeStar and
    /// GameStar. Code 2 leaves the shown balance unchanged: with GameStar 15 and TakeStar 2,
    /// spending 1 makes TakeStar 3 (balance 12), and confirming 1 then gives GameStar 14 and
    /// TakeStar 2, still 12. whoRequest only runs the web coroutine, which code 2 never starts, so
    /// null is passed there.
    /// </summary>
    public void ToHandleStar(int HandleCode, int Star, MonoBehaviour whoRequest)
    {
        string strSql = "Select TakeStar,GameStar from Userinfo where UserSaveID = 1";
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            Dictionary<string, string> backDic = (Dictionary<string, string>)backList[0];
            // Before the first login has been saved there is no Userinfo row. It is made with the
            // new-install values that GetPlayerStar shows, so that a spend is kept.
            if (backDic.Count == 0)
            {
                SaveWebStar(15, 1, 0);
                backDic = new Dictionary<string, string> { { "TakeStar", "0" }, { "GameStar", "15" } };
            }
            int takeStar = int.Parse( backDic["TakeStar"]);
            int gameStar = int.Parse(backDic["GameStar"]);

            // With TakeStar 0 there is nothing to resend, so code 0 does nothing.
            if (HandleCode == 0 && takeStar != 0)
            {
                Dictionary<string, string> webData = new Dictionary<string, string>();
                webData.Add("UID", SystemInfo.deviceUniqueIdentifier);
                webData.Add("DeviceType", "2");
                webData.Add("SpendStar", takeStar.ToString());
                whoRequest.StartCoroutine(GlobalHandle.Instance.WebPostRequest("GameSpend.php", webData, SystemInfo.deviceUniqueIdentifier + takeStar.ToString(), (int EndCode, string WebStr) =>
                {
                    // On EndCode 1 the spend stays in TakeStar, so a later code 0 call posts it
                    // again.
                    if (EndCode == 1)
                    {
                        return;
                    }

                    Debug.Log(WebStr);
                    LitJson.JsonData webReturn = LitJson.JsonMapper.ToObject(WebStr);
                    // Only a success state with a known user is applied, and it uses the server's
                    // SpendStar rather than the local total.
                    if (webReturn["State"].ToString() =="0" && webReturn["data"]["UserID"].ToString() !="0")
                    { 
                        int webSpendStar = int.Parse(webReturn["data"]["SpendStar"].ToString());
                        ToHandleStar(2, webSpendStar, null);
                    }
                }));
            }
            else if (HandleCode == 1)
            {
                // Counted as pending before the post, so the balance drops at once and the spend
                // survives a failed request.
                takeStar = takeStar + Star;
                string strSQl = "Update Userinfo set TakeStar = "+ takeStar.ToString() + " where UserSaveID = 1";
                GlobalHandle.Instance.ExeSQL(strSQl, null);

                Dictionary<string, string> webData = new Dictionary<string, string>();
                webData.Add("UID", SystemInfo.deviceUniqueIdentifier);
                webData.Add("DeviceType", "2");
                webData.Add("SpendStar", Star.ToString());
                whoRequest.StartCoroutine(GlobalHandle.Instance.WebPostRequest("GameSpend.php", webData, SystemInfo.deviceUniqueIdentifier + takeStar.ToString(), (int EndCode, string WebStr) =>
                {
                    if (EndCode == 1)
                    {
                        return;
                    }

                    LitJson.JsonData webReturn = LitJson.JsonMapper.ToObject(WebStr);
                    if (webReturn["State"].ToString() == "0" && webReturn["data"]["UserID"].ToString() != "0")
                    {
                        int webSpendStar = int.Parse(webReturn["data"]["SpendStar"].ToString());
                        ToHandleStar(2, webSpendStar, null);
                    }
                }));
            }
            else if (HandleCode == 2)
            {
                takeStar = takeStar - Star;
                gameStar = gameStar - Star;
                string strSQl = "Update Userinfo set TakeStar = " + takeStar.ToString() + ", GameStar = " + gameStar + " where UserSaveID = 1";
                Debug.Log(strSQl);
                GlobalHandle.Instance.ExeSQL(strSQl, null);
            }
        });
    }

    /// <summary>
    /// Stores the server's star total, ad flag and user id in the single Userinfo row. An empty
    /// table gets a new row with TakeStar 0. An existing row keeps its TakeStar, so pending spends
    /// are still subtracted from the new total.
    /// </summary>
    public void SaveWebStar(int Star, int ShowAD,int UserID)
    {
        string strSql = "Select count(*) from Userinfo";
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            Dictionary<string, string> backDic = (Dictionary<string, string>)backList[0];
            if (backDic["count(*)"] == "0")
            {
                strSql = "Insert into Userinfo(UserSaveID,UserID,ShowAD,GameStar,TakeStar) Values  (1, "+ UserID + ", " + ShowAD + ", " + Star + ", 0);";
                GlobalHandle.Instance.ExeSQL(strSql, null);
            }
            else
            {
                strSql = "Update Userinfo set GameStar = " + Star + ",ShowAD = " + ShowAD + " ,UserID= "+UserID+" where UserSaveID = 1";
                GlobalHandle.Instance.ExeSQL(strSql, null);
            }
        });
    }

    /// <summary>
    /// Records a solved level and keeps the best result. The row is updated only when no step count
    /// is stored yet (0) or the new count is lower: stored 12 with a new 9 updates, while a new 14
    /// leaves it. FinishTime changes only with that update, and an unknown LevelID changes nothing.
    /// </summary>
    public void SaveFinishGameLevel(int LevelID,int UserStep)
    {
        // Seconds since 1970-01-01, found by subtracting the epoch converted to local time from
        // the local clock; GetLevelDataSave sorts finished levels by it.
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); 
        long timeData = (long)(DateTime.Now - startTime).TotalSeconds; 

        string strSql = "Select * from LockMe where LevelID = "+LevelID;
        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList back) =>
        {
            Dictionary<string, string> dicBack = (Dictionary<string, string>) back[0];
            if(dicBack.Count == 0)
            { return; }

            if(int.Parse(dicBack["UserStep"]) ==0|| int.Parse(dicBack["UserStep"]) > UserStep)
            {
                strSql = "Update LockMe set UserStep = " + UserStep + " ,isFinish = 1 ,FinishTime = "+ timeData +" where LevelID = "+LevelID; 
                GlobalHandle.Instance.ExeSQL(strSql, null);
            }
        });
    }

    /// <summary>
    /// LevelID -1 selects finished levels, newest first when SortTime is set. A positive LevelID
    /// selects that one level. 0 or any other negative value selects unfinished levels, highest
    /// LevelID first when SortTime is set. Each query is capped at 100 rows.
    /// </summary>
    public void GetLevelDataSave(int LevelID, bool SortTime, Action<ArrayList> CallBack)
    {
        string strSql = "Select * from LockMe where isFinish = 0 ";
        
        if (LevelID == -1)
        {
            strSql = "Select * from LockMe where isFinish = 1 ";
            if (SortTime)
            {
                strSql += " order by FinishTime desc";
            }
        }
        else if (LevelID > 0)
        {
            strSql = "Select * from LockMe where LevelID = " + LevelID;
        }
        else
        {
            if (SortTime)
            {
                strSql += " order by LevelID desc";
            }
        }

        strSql += " limit 0,100";
        Debug.Log(strSql);


        GlobalHandle.Instance.ExeSQL(strSql, (ArrayList backList) =>
        {
            CallBack(backList);
        });
    }

    /// <summary>
    /// Fetches more levels whenever fewer than 30 are stored. Otherwise it fetches only when fewer
    /// than 20 lie between the row count and the highest finished LevelID, e.g. 50 stored with
    /// level 35 finished gives 15 and a fetch. With 30 or more levels and none finished, nothing is
    /// fetched.
    /// </summary>
    public void CheckLevelInGame(MonoBehaviour whoCheck)
    {
        string CheckSQL = "Select count(*) from LockMe ";
        GlobalHandle.Instance.ExeSQL(CheckSQL, (ArrayList backList) =>
        {
            Dictionary<string, string> dic = (Dictionary<string, string>)backList[0];
            int LevelNum = int.Parse(dic["count(*)"]);
            if (LevelNum < 30)
            {
                ToRequestLevelFromServer(whoCheck,LevelNum);
            }
            else
            {
                CheckSQL = "Select * from LockMe where isFinish = 1 order by LevelID desc  limit 0,1";
                GlobalHandle.Instance.ExeSQL(CheckSQL, (ArrayList back) =>
                {
                    Dictionary<string, string> backDic = (Dictionary<string, string>)back[0];
                    if (backDic.Count == 0)
                    {
                        return;
                    }

                    if (LevelNum - int.Parse(backDic["LevelID"]) < 20)
                    {
                        ToRequestLevelFromServer(whoCheck,LevelNum);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Posts the stored level count as LevelBegin and inserts each returned level as unsolved
    /// (UserStep, isFinish and FinishTime all 0). Each value is written as a quoted literal passed
    /// through EscapeSql. A returned LevelID that is already stored conflicts with the primary key,
    /// so SQLite rejects that insert.
    /// </summary>
    private void ToRequestLevelFromServer(MonoBehaviour whoRequest,int LevelNum)
    {
        Dictionary<string, string> webData = new Dictionary<string, string>();
        webData.Add("UID", SystemInfo.deviceUniqueIdentifier);
        webData.Add("DeviceType", "2");
        webData.Add("LevelBegin", LevelNum.ToString());
        whoRequest.StartCoroutine(GlobalHandle.Instance.WebPostRequest("RequestLevelInfo.php", webData, SystemInfo.deviceUniqueIdentifier + LevelNum.ToString(), (int EndCode, string WebStr) =>
        {
            if (EndCode == 1)
            {
                return;
            }

            Debug.Log(WebStr);
            LitJson.JsonData webReturn = LitJson.JsonMapper.ToObject(WebStr);
            if (webReturn["State"].ToString() == "0")
            {
                webReturn = webReturn["data"];
                for (int i = 0; i < webReturn.Count; i++)
                {
                    LitJson.JsonData perLevelData = webReturn[i];
                    string strSQL = "Insert Into LockMe (LevelID,LevelInfo,LevelAnswer,LevelStep,LevelOut,UserStep,isFinish,FinishTime) values ( '" + EscapeSql(perLevelData["LevelID"].ToString()) + "' , ";
                    strSQL += "'" + EscapeSql(perLevelData["LevelInfo"].ToString()) + "' , ";
                    strSQL += "'" + EscapeSql(perLevelData["LevelAnswer"].ToString()) + "' , ";
                    strSQL += "'" + EscapeSql(perLevelData["LevelStep"].ToString()) + "' , ";
                    strSQL += "'" + EscapeSql(perLevelData["LevelOut"].ToString()) + "' , ";
                    strSQL += "'" + 0 + "' , ";
                    strSQL += "'" + 0 + "' , ";
                    strSQL += "'" + 0 + "');";
                    GlobalHandle.Instance.ExeSQL(strSQL, null);
                    Debug.Log(strSQL);
                }
            }
        }));
    }

    /// <summary>
    /// Doubles each single quote, the SQL way to place a quote inside a quoted literal, e.g. it's
    /// becomes it''s; null is returned unchanged.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    static Action<ArrayList> callBack_GetPlayerStar;
    static Action<ArrayList> callBack_GetLevelDataSave;
    static Action<int, string> callBack_Web;
}
