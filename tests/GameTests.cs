/*
 * Drives the game scene through a fresh install and each test's GameServer: the tutorial's two
 * boards, the first level's board, drags that do and do not move, winning and its hearts, the end
 * layer's buttons, hints and the level list. Moves are played as drags on screen through Play's
 * Drag and PlayAnswer. SendMessage calls go straight to the scene's handlers to set up a level, a
 * move count or the end layer. State is read back from texts, from counts of cloned objects and
 * from rows of the LockMe and Userinfo tables.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : Play
{
    [Fact]
    public void TutorialBoardsAreWonThroughToTheGame()
    {
        // With HavePlay unset, the first tap goes to the tutorial scene, whose first board shows
        // one arrow for its one move.
        Host.Start();
        Tap("Btn_TapToStart");
        Assert.Equal("Please move the slider in the direction of the arrow", Text("Txt_Tip"));
        Assert.Equal(1, Count("Img_Arrow(Clone)"));
        Wait(1.5f);
        // "5420121" drags the block at cell (0, 1) two cells in turn 4 on a 4-cell board.
        PlayAnswer("5420121,", 4);
        Until(() => Tip != null);
        Assert.Equal("Congratulations on completing the teaching, let's go again!", Tip);
        // The second board is ready once its one Block_Heng exists; it again shows one arrow and
        // is won in two moves.
        Until(() => Count("Block_Heng(Clone)") == 1);
        Assert.Equal(1, Count("Img_Arrow(Clone)"));
        Wait(1.5f);
        PlayAnswer("3113132,5420121,", 4);
        Until(() => Tip == "Have fun and play!");
        Until(() => Engine.ActiveScene == "GameScene");
    }

    [Fact]
    public void TutorialBackReturnsHomeAndMoreOpensTheLevelList()
    {
        Host.Start();
        Tap("Btn_TapToStart");
        // Btn_More in the tutorial opens the level list layer over it, and Btn_Back then leaves
        // for HomeScene.
        Tap("Btn_More");
        Assert.Equal(1, Count("GameLevelLayer(Clone)"));
        Tap("Btn_Back");
        Assert.Equal("HomeScene", Engine.ActiveScene);
    }
}

public class GameTests : Play
{
    [Fact]
    public void FirstStartShowsTheBuiltInLevel()
    {
        OpenGame();
        // Level 1 needs no server data: number 0001, a best of 2 moves, and the 15 hints the
        // GameServer gives a new user.
        Assert.Equal(("NO.0001", "Moves: 0", "Best: 2", "Hints 15"), (Text("Txt_ID"), Text("Txt_Moves"), Text("Txt_Best"), Text("Txt_Hints")));
        Assert.Equal(1, Count("Img_Level(Clone)"));
        Assert.Equal(6, Count("Img_Line(Clone)"));
        Assert.Equal((1, 1, 1), (Count("Block_Boat(Clone)"), Count("Block_Su(Clone)"), Count("Img_WaitRabbit(Clone)")));
        Assert.Equal("Block_Boat(Clone)", Find("Img_JumpRabbit(Clone)").transform.parent.gameObject.name);
        // Each board line is as long as half the board's diagonal; for example, a 600 by 400 board
        // gives sqrt(300² + 200²) ≈ 360.6.
        float lineLength = Mathf.Sqrt(Mathf.Pow(Scenes.BoardSize.x / 2, 2) + Mathf.Pow(Scenes.BoardSize.y / 2, 2));
        Assert.All(Engine.Objects().Where(g => g.name == "Img_Line(Clone)"), line => Assert.Equal(lineLength, line.transform.rect.width, 0.01));
        // Loading level 2 by message, without the level list, must again seat the jumping rabbit
        // on the boat.
        Find("GameScene").SendMessage("HaveSeleLevelToPlay", new Dictionary<string, string> { ["LevelID"] = "2", ["LevelInfo"] = "0000000000305530", ["LevelStep"] = "2" });
        Wait(1.5f);
        Assert.Equal("Block_Boat(Clone)", Find("Img_JumpRabbit(Clone)").transform.parent.gameObject.name);
    }

    [Fact]
    public void BlockedAndOffBoardDragsCountNoMoveButAFreeOneDoes()
    {
        OpenGame();
        Rect boat = Find("Block_Boat(Clone)").transform.ScreenRect;
        // Two drags from cell (0, 1) that the board does not allow, a touch that begins and ends
        // on one cell, and a drag starting at screen point (1, 1) off the board must all leave the
        // count at 0 and the boat where it was.
        Drag(0, 1, 4, 2, 4);
        Drag(0, 1, 3, 2, 4);
        Engine.Touch(TouchPhase.Began, Cell(2, 1, 4));
        Engine.Frame(Host.FrameTime);
        Engine.Touch(TouchPhase.Ended, Cell(2, 1, 4));
        Engine.Frame(Host.FrameTime);
        Host.Drag(1, 1, Cell(2, 2, 4).x, Cell(2, 2, 4).y);
        Assert.Equal("Moves: 0", Text("Txt_Moves"));
        Assert.Equal(boat, Find("Block_Boat(Clone)").transform.ScreenRect);
        // Moving the block at (2, 1) one cell in turn 1 is the first move of level 1's answer, and
        // it counts.
        Drag(2, 1, 1, 1, 4);
        Assert.Equal("Moves: 1", Text("Txt_Moves"));
        // Halving the scene's scale shrinks Panel_Move on screen. Cell and Drag measure it afresh,
        // so the answer's second move still lands, and the boat then reports block tag 102.
        Find("GameScene").transform.localScale = new Vector3(0.5f, 0.5f, 1);
        Drag(0, 1, 4, 2, 4);
        Assert.Equal(102, Find("Block_Boat(Clone)").GetComponent<GameBlock>().GetBlockTag());
    }

    [Fact]
    public void WinShowsHeartsCountsTheMovesAndSavesTheLevel()
    {
        OpenGame();
        // "3112122,5420121," is level 1's two-move answer: (2, 1) one cell in turn 1, then (0, 1)
        // two cells in turn 4.
        PlayAnswer("3112122,5420121,", 4);
        Until(() => Find("GameEndLayer(Clone)") != null);
        Until(() => Text("Txt_BestStep") == "Moves: 2");
        Wait(1.1f);
        // Winning in the best count of 2 gives three heart images, which exist 1.1 s after the
        // count shows.
        Assert.Equal(3, Engine.Objects().Count(g => g.name.StartsWith("Img_Heart")));
        // The win is stored on level 1's LockMe row as finished in 2 steps; Rows gives every
        // column as a string.
        var level = Rows("Select * from LockMe where LevelID = 1").Single();
        Assert.Equal(("1", "2"), (level["isFinish"], level["UserStep"]));
    }

    [Theory]
    [InlineData(2, 3)]
    [InlineData(4, 2)]
    [InlineData(5, 1)]
    public void HeartsFollowTheMovesAgainstTheBest(int moves, int hearts)
    {
        OpenGame();
        // Level 1's best is 2, so 2 moves give 3 hearts, 4 give 2 and 5 give 1; each
        // UserHaveMoveSetp call adds one move with no drag.
        for (int i = 0; i < moves; i++) Find("GameScene").SendMessage("UserHaveMoveSetp");
        Find("GameScene").SendMessage("ShowGameEndLayer");
        Wait(1.5f);
        Assert.Equal(hearts, Engine.Objects().Count(g => g.name.StartsWith("Img_Heart")));
    }

    [Fact]
    public void EndLayerReplaysGoesOnAndGoesHome()
    {
        OpenGame();
        PlayAnswer("3112122,5420121,", 4);
        Until(() => Find("GameEndLayer(Clone)") != null);
        // Replay restarts level 1 at 0 moves with 6 lines again, so the old board's lines are
        // gone.
        Tap("Btn_Replay");
        Wait(1.5f);
        Assert.Equal(("NO.0001", "Moves: 0"), (Text("Txt_ID"), Text("Txt_Moves")));
        Assert.Equal(6, Count("Img_Line(Clone)"));
        PlayAnswer("3112122,5420121,", 4);
        Until(() => Find("GameEndLayer(Clone)") != null);
        // ShowFullAD is set to 5 before Btn_Next, and the full-screen advert is printed on the way
        // to level 2.
        PlayerPrefs.SetString("ShowFullAD", "5");
        Tap("Btn_Next");
        Wait(0.5f);
        var next = Rows("Select * from LockMe where LevelID = 2").Single();
        Assert.Equal(("NO.0002", "Best: " + next["LevelStep"]), (Text("Txt_ID"), Text("Txt_Best")));
        Assert.True(Printed("advert: full-screen advert shown"));
        // The test holds each block to two non-zero places of LevelInfo; for example, 6 non-zero
        // digits must give 3 blocks of the three kinds.
        Assert.Equal(next["LevelInfo"].Count(c => c != '0') / 2, Count("Block_Boat(Clone)") + Count("Block_Su(Clone)") + Count("Block_Heng(Clone)"));
        Find("GameScene").SendMessage("ShowGameEndLayer");
        Tap("Btn_Home");
        Assert.Equal("HomeScene", Engine.ActiveScene);
    }

    [Fact]
    public void HintSpendsFiveShowsArrowsAndIsConfirmed()
    {
        OpenGame();
        Tap("Btn_Hints");
        // A hint costs 5 of the 15 and shows one arrow at once. Once the spend is confirmed,
        // GameStar is 10 and TakeStar, the amount held, is back to 0.
        Assert.Equal(("Hints 10", 1), (Text("Txt_Hints"), Count("Img_Arrow(Clone)")));
        Wait(1.5f);
        var user = Rows("Select * from Userinfo").Single();
        Assert.Equal(("10", "0"), (user["GameStar"], user["TakeStar"]));
        // A second hint while one runs only shows a tip. Printed is cleared so that only this
        // drag's sounds count: a drag other than the hinted one plays NotSelect, and the level can
        // still be won.
        Tap("Btn_Hints");
        Assert.Equal("The prompt has started", Tip);
        Engine.Printed.Clear();
        Drag(0, 1, 4, 2, 4);
        Assert.True(Printed("sound: NotSelect"));
        PlayAnswer("3112122,5420121,", 4);
        Until(() => Find("GameEndLayer(Clone)") != null);
    }

    [Fact]
    public void HintBeforeTheLoginIsSavedIsKept()
    {
        OpenGame();
        // With the Userinfo row deleted, the spend still shows 10 and ends in one row with
        // GameStar 10 and nothing held.
        GlobalHandle.Instance.ExeSQL("Delete from Userinfo", null);
        Tap("Btn_Hints");
        Assert.Equal("Hints 10", Text("Txt_Hints"));
        Wait(1);
        var user = Rows("Select * from Userinfo").Single();
        Assert.Equal(("10", "0"), (user["GameStar"], user["TakeStar"]));
    }

    [Fact]
    public void HintBelowFiveOpensTheShop()
    {
        Host.Start();
        // The wait lets the login write the Userinfo row, which the update then lowers to 4, one
        // short of a hint's cost.
        Wait(0.5f);
        GlobalHandle.Instance.ExeSQL("Update Userinfo set GameStar = 4 where UserSaveID = 1", null);
        PlayerPrefs.SetString("HavePlay", "InGame");
        Tap("Btn_TapToStart");
        Wait(0.5f);
        Tap("Btn_Hints");
        Assert.Equal(1, Count("ShopLayer(Clone)"));
    }

    [Fact]
    public void LevelListShowsBothListsInOrderAndPlaysTheChosenLevel()
    {
        OpenGame();
        int stored = Rows("Select * from LockMe").Count;
        // Levels 1 (in 2 steps) and 2 (in 99) are marked finished, so the unfinished list holds
        // the rest and begins at level 3.
        HandleSQL.Instance.SaveFinishGameLevel(1, 2);
        HandleSQL.Instance.SaveFinishGameLevel(2, 99);
        Tap("Btn_More");
        Assert.Equal(stored - 2, Count("LevelItem(Clone)"));
        Assert.Equal("NO.0003", Text("Txt_LevelID"));
        Tap("Btn_Finish");
        Assert.Equal(2, Count("LevelItem(Clone)"));
        // The finished list shows 3 hearts for level 1 at its best of 2, and 1 heart for level 2's
        // 99 steps.
        Assert.Equal(3 + 1, Count("img_heart01") + Count("img_heart02") + Count("img_heart03"));
        Tap("Btn_NotFinish");
        // Toggle_Order reverses the unfinished list so it begins at the highest LevelID; for
        // example, 30 stored levels give NO.0030.
        Tap("Toggle_Order");
        Assert.Equal("NO." + stored.ToString("D4"), Text("Txt_LevelID"));
        var first = Find("LevelItem(Clone)");
        // The item's Cell preview has one child per non-zero place of that level's LevelInfo.
        Assert.Equal(first.transform.Find("Cell").childCount, Rows("Select * from LockMe order by LevelID desc limit 1").Single()["LevelInfo"].Count(c => c != '0'));
        Tap("Btn_Select");
        Assert.Equal(0, Count("GameLevelLayer(Clone)"));
        Assert.Equal("NO." + stored.ToString("D4"), Text("Txt_ID"));
        // After Engine.Reset the game reopens on the chosen level, so the choice outlasts the
        // reset.
        Engine.Reset();
        OpenGame();
        Assert.Equal("NO." + stored.ToString("D4"), Text("Txt_ID"));
        Tap("Btn_More");
        Tap("Btn_Close");
        Assert.Equal(0, Count("GameLevelLayer(Clone)"));
    }

    [Fact]
    public void GameStartStoresTheServersLevels()
    {
        OpenGame();
        // At game start, the levels fetched from the GameServer are stored in LockMe, at least 30
        // of them.
        Assert.True(Rows("Select * from LockMe").Count >= 30);
    }
}
