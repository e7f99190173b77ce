/*
 * Tests the rules behind the screens by calling HandleSQL and GlobalHandle directly. It covers
 * hints held until confirmed, finished levels keeping their step counts and being picked and
 * ordered, the difficulty bands and the texts' language. Through the game scene, it also checks
 * that every stored level is won by its answer in its step count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests : Play
{
    [Fact]
    public void SpendingIsHeldUntilConfirmed()
    {
        HandleSQL.Instance.SaveWebStar(20, 1, 7);
        var who = new GameObject("Who").AddComponent<GameBlock>();
        // 5 of the 20 saved hints are held, so the balance reads 15. After the request to a
        // GameServer that has had no login, TakeStar still holds 5.
        HandleSQL.Instance.ToHandleStar(1, 5, who);
        int hints = 0;
        HandleSQL.Instance.GetPlayerStar((star, ad) => hints = star);
        Assert.Equal(15, hints);
        Wait(0.5f);
        Assert.Equal("5", Rows("Select * from Userinfo").Single()["TakeStar"]);
        // Calling ToHandleStar with 2 and then saving the server's 15 ends with 15 shown and
        // stored and nothing held, so the 5 is not taken off twice.
        HandleSQL.Instance.ToHandleStar(2, 5, null);
        HandleSQL.Instance.SaveWebStar(15, 1, 7);
        HandleSQL.Instance.GetPlayerStar((star, ad) => hints = star);
        var user = Rows("Select * from Userinfo").Single();
        Assert.Equal((15, "15", "0"), (hints, user["GameStar"], user["TakeStar"]));
    }

    /// <summary>
    /// Gives the LevelIDs that GetLevelDataSave returns, comma-joined, such as "2,4".
    /// </summary>
    string Selected(int levelId, bool sortTime)
    {
        string ids = "";
        HandleSQL.Instance.GetLevelDataSave(levelId, sortTime, list => ids = string.Join(",", list.Cast<Dictionary<string, string>>().Select(r => r["LevelID"])));
        return ids;
    }

    [Fact]
    public void FinishedLevelKeepsTheLowerStepCount()
    {
        // The inserted row fills all eight LockMe columns. Saving 5 steps then 7 keeps 5 and marks
        // the level finished; 3 then replaces it.
        GlobalHandle.Instance.ExeSQL("Insert into LockMe values (1, '0000553000300000', '', 2, 0, 0, 0, 0)", null);
        HandleSQL.Instance.SaveFinishGameLevel(1, 5);
        HandleSQL.Instance.SaveFinishGameLevel(1, 7);
        Assert.Equal(("5", "1"), (Rows("Select * from LockMe").Single()["UserStep"], Rows("Select * from LockMe").Single()["isFinish"]));
        HandleSQL.Instance.SaveFinishGameLevel(1, 3);
        Assert.Equal("3", Rows("Select * from LockMe").Single()["UserStep"]);
    }

    [Fact]
    public void StoredLevelsAreSelectedAndOrdered()
    {
        // Levels 1 and 3 are stored as finished, and 2 and 4 as not.
        GlobalHandle.Instance.ExeSQL("Insert into LockMe values (1, '0000553000300000', '', 2, 0, 2, 1, 300), (2, '0000553000300000', '', 2, 0, 0, 0, 0),"
            + " (3, '0000553000300000', '', 2, 0, 4, 1, 500), (4, '0000553000300000', '', 2, 0, 0, 0, 0)", null);
        // Level 0 selects the unfinished levels and -1 the finished ones; here sortTime reverses
        // each order, and 3 selects only level 3.
        Assert.Equal(("2,4", "4,2"), (Selected(0, false), Selected(0, true)));
        Assert.Equal(("1,3", "3,1"), (Selected(-1, false), Selected(-1, true)));
        Assert.Equal("3", Selected(3, false));
    }

    [Theory]
    [InlineData(6, 1)]
    [InlineData(7, 2)]
    [InlineData(11, 3)]
    [InlineData(14, 4)]
    public void DifficultyBandsFollowTheBestStepCount(int step, int band)
        => Assert.Equal(band, GlobalHandle.Instance.GetLevelType(step));

    [Fact]
    public void TextsFollowTheSystemLanguage()
    {
        // LC_ALL is restored in finally because Play sets English once for the whole module, and
        // later tests expect English texts.
        Environment.SetEnvironmentVariable("LC_ALL", "zh_CN.UTF-8");
        try
        {
            Assert.Equal("恋恋兔子", GlobalHandle.Instance.GetLanguageByKey("GameName"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("LC_ALL", "en_US.UTF-8");
        }
        Assert.Equal("Hello, My Rabbit", GlobalHandle.Instance.GetLanguageByKey("GameName"));
    }

    [Fact]
    public void EveryLevelIsWonByItsAnswerInItsStepCount()
    {
        OpenGame();
        var levels = Rows("Select * from LockMe order by LevelID");
        Assert.True(levels.Count >= 30);
        foreach (var level in levels)
        {
            Find("GameScene").SendMessage("HaveSeleLevelToPlay", level);
            Wait(1.5f);
            // cellNum is the side of the square LevelInfo; for example, 16 characters give a 4 by
            // 4 board. Replay closes the end layer before the next level is sent.
            PlayAnswer(level["LevelAnswer"], (int)Math.Sqrt(level["LevelInfo"].Length));
            Until(() => Find("GameEndLayer(Clone)") != null);
            Until(() => Text("Txt_BestStep") == "Moves: " + level["LevelStep"]);
            Tap("Btn_Replay");
        }
    }
}
