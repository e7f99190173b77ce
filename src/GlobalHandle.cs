/*
 * Shared helper singleton for the game. It signs and sends form POST requests, runs SQL against a
 * local SQLite file, and maps the raw move count to a level type. It also captures and shares a
 * screenshot and returns UI strings in the system language. Coroutine members need a MonoBehaviour
 * to run them.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;
using System.IO;

/**游戏总控制台 负责通讯 */
public class GlobalHandle
{
    /// <summary>
    /// Created eagerly on first use of the type and never replaced.
    /// </summary>
    private static readonly GlobalHandle _instance = new GlobalHandle();

    public static GlobalHandle Instance{get{return _instance;}}

    //游戏的基本配置信息
    public readonly string IOS_AppID = "YOUR_IOS_APP_ID";
    readonly string webUrl = "https://www.game-server.example/unity/game/";
    /// <summary>
    /// The database file lives in persistentDataPath, so it persists across app launches.
    /// </summary>
    readonly string _constr = "URI=file:" + Application.persistentDataPath + "/Type.fy";
    
    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte.
    /// </summary>
    public string MD5String (string input) {
        MD5 md5Hash = MD5.Create();
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
        StringBuilder sBuilder = new StringBuilder();
        for (int i = 0; i < data.Length; i++) {
            sBuilder.Append(data[i].ToString("x2"));
        }
        return sBuilder.ToString();
    }


    /** 网页请求转务类 全部用Post模式且只传递Key-Value */
    public IEnumerator WebPostRequest(string requestUrl, Dictionary<string, string> postData, string MD5Key, System.Action<int, string> CallBack)
    {
        WWWForm form = new WWWForm();

        //计算请求时间 -->用于防止伪造
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        // Whole seconds between now and the Unix epoch converted to local time. The same value is
        // sent and used in the signature.
        long timeData = (long)(DateTime.Now - startTime).TotalSeconds;

        //添加数据
        foreach( KeyValuePair<string, string> keyValue in postData)
        {
            form.AddField(keyValue.Key, keyValue.Value);
        }

        //将过程中产生的数据MD5加密 用于防止被破解
        form.AddField("CurrentTime", timeData.ToString());
        // Only the last four digits of the time are signed. For timeData 1234567 the hashed text
        // is "4567" + MD5Key + "GY".
        string SendMD5 = (timeData % 10000).ToString() + MD5Key +  "GY";
        string SendStr = MD5String(SendMD5);
        form.AddField("MD5", SendStr);

        Debug.LogFormat("Begin To Request :{0}", webUrl + requestUrl);

        WWW webCall = new WWW(webUrl + requestUrl, form);

        // Yielding the WWW object suspends the coroutine until the request finishes.
        yield return webCall;

        // The callback gets code 1 with the error text on failure, or code 0 with the response
        // body on success.
        if (webCall.error != null)
        {
            CallBack(1, webCall.error);
        }
        else
        {
            CallBack(0, webCall.text);
        }
    }
    /** 操作数据库的执行函数 */
   public void ExeSQL(string SQL, System.Action<ArrayList> CallBack)
    {
        //实例化一个连接
        IDbConnection con = new SqliteConnection(_constr);
        // Each call opens and closes its own connection, so calls do not share any transaction
        // state.
        con.Open();
        //操作
        IDbCommand dbcmd = con.CreateCommand();
        //构建SQL语句
        dbcmd.CommandText = SQL;
        //读取数据
        IDataReader read = dbcmd.ExecuteReader();
        //如果有回调
        if (CallBack != null)
        {
            ArrayList row_Array = new ArrayList();
            while (read.Read())
            {
                int FieldCount = read.FieldCount;
                // Each row becomes a dictionary from column name to the value's string form, so
                // callers never hold live reader data.
                Dictionary<string, string> row_Item = new Dictionary<string, string>();
                for (int i = 0; i < FieldCount; i++)
                {
                    string fieldName = read.GetName(i);
                    string FieldValue = read[fieldName].ToString();
                    row_Item.Add(fieldName, FieldValue);
                }
                row_Array.Add(row_Item);
            }
            //添加空值行 便于判断
            if (row_Array.Count == 0)
            {
                // A query with no rows still returns one empty dictionary, so callers can read
                // element 0 and test its Count.
                row_Array.Add(new Dictionary<string, string>());
            }
            // The callback runs before the reader and connection are closed.
            CallBack(row_Array);
        }
        //关闭文件
        read.Close();
        read = null;
        dbcmd.Dispose();
        dbcmd = null;
        con.Close();
    }



    /// <summary>
    /// Maps a move count to types 1–4. Values below 7 give 1, 7–10 give 2, 11–13 give 3, and 14 or
    /// more give 4.
    /// </summary>
    public int GetLevelType(int Step)
    {
        if (Step < 7)
        {
            return 1;
        }
        if (Step < 11)
        {
            return 2;
        }
        else if (Step < 14)
        {
            return 3;
        }
        else
        {
            return 4;
        }
    }

    /** 启动分享功能 */
    public IEnumerator CallToShare()
    {
        string ImgName = "ShareImg.png";
        string screenShotPath = Application.persistentDataPath + "/" + ImgName;
        // An earlier share's image is removed, so the wait below is for the new one.
        File.Delete(screenShotPath);
        ScreenCapture.CaptureScreenshot(ImgName);
        // Polls every 0.1 s until the screenshot appears at the persistentDataPath location. There
        // is no time limit.
        while (!File.Exists(screenShotPath))
        {
            Debug.Log("文件是不存在");
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("文件是存在");

        // The screenshot file and a fixed text are passed to the NativeShare plugin.
        var thisShare = new NativeShare();
        thisShare.SetText("https://www.game-server.example/key=share");
        thisShare.AddFile(screenShotPath);
        thisShare.Share();
    }

    /** 国际化处理文字 */
    public string GetLanguageByKey(string Key)
    {
        // Simplified and Traditional Chinese get their own tables. Every other system language
        // falls back to English.
        string Language = Application.systemLanguage.ToString();
        string Result = string.Empty;
        switch (Language)
        {
            case "ChineseSimplified":
                switch (Key)
                {
                    case "BuySuccess":
                        Result = "购买成功！谢谢支持";
                        break;
                    case "HaveHints":
                        Result = "提示已经开始了";
                        break;
                    case "FinishFirstIn":
                        Result = "恭喜完成教学，我们再来一次！";
                        break;
                    case "OverFirstIn":
                        Result = "愉快的来玩耍吧！";
                        break;
                    case "GameName":
                        Result = "恋恋兔子";
                        break;
                    case "TipInfo":
                        Result = "请按箭头方向移动滑块";
                        break;
                    case "NOWatchAD":
                        Result = "视频正在准备中！";
                        break;
                    default:
                        break;
                }
                break;
            case "ChineseTraditional":
                switch (Key)
                {
                    case "BuySuccess":
                        Result = "購買成功！謝謝支持";
                        break;
                    case "HaveHints":
                        Result = "提示已經開始了";
                        break;
                    case "FinishFirstIn":
                        Result = "恭喜完成教學，我們再來一次！";
                        break;
                    case "OverFirstIn":
                        Result = "愉快的來玩耍吧！";
                        break;
                    case "GameName":
                        Result = "戀戀兔子";
                        break;
                    case "TipInfo":
                        Result = "請按箭頭方向移動滑塊";
                        break;
                    case "NOWatchAD":
                        Result = "視頻正在準備中！";
                        break;
                    default:
                        break;
                }
                break;

            default:
                switch (Key)
                {
                    case "BuySuccess":
                        Result = "Purchase success! Thank you for your support";
                        break;
                    case "HaveHints":
                        Result = "The prompt has started";
                        break;
                    case "FinishFirstIn":
                        Result = "Congratulations on completing the teaching, let's go again!";
                        break;
                    case "OverFirstIn":
                        Result = "Have fun and play!";
                        break;
                    case "GameName":
                        Result = "Hello, My Rabbit";
                        break;
                    case "TipInfo":
                        Result = "Please move the slider in the direction of the arrow";
                        break;
                    case "NOWatchAD":
                        Result = "The video is in preparation!";
                        break;
                    default:
                        break;
                }
                break;
        }

        // An unknown key returns an empty string.
        return Result;
    }
}
