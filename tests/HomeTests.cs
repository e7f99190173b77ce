/*
 * Checks the home screen after launch: the texts and login row a new user gets from the
 * GameServer, the resending of hints spent but not confirmed, and which scene the start and help
 * buttons open. It also covers the share, rate and shop buttons, whose outside calls show up as
 * printed lines.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests : Play
{
    [Fact]
    public void LaunchShowsNameAndBalanceThenSavesTheLogin()
    {
        Host.Start();
        Assert.Equal("Hello, My Rabbit", Text("Txt_GameName"));
        Assert.Equal("Hints 15", Text("Txt_Hints"));
        Wait(0.5f);
        // After the login, the single Userinfo row holds the GameServer's new user: ID 1, 15
        // hints, adverts on, nothing held.
        var user = Rows("Select * from Userinfo").Single();
        Assert.Equal(("1", "15", "1", "0"), (user["UserID"], user["GameStar"], user["ShowAD"], user["TakeStar"]));
        Assert.True(Printed("advert: banner shown"));
        // Going to help and back must leave one object tagged Sound, not one per visit to the home
        // scene.
        Tap("Btn_Help");
        Tap("Btn_Back");
        Wait(0.5f);
        Assert.Single(Engine.Objects(), g => g.tag == "Sound");
    }

    [Fact]
    public void LaunchResendsUnconfirmedSpending()
    {
        Host.Start();
        Wait(0.5f);
        // Marking 5 hints as held and relaunching shows 10 at once. The launch resends the spend,
        // and once it is confirmed the row reads 10 with nothing held.
        GlobalHandle.Instance.ExeSQL("Update Userinfo set TakeStar = 5 where UserSaveID = 1", null);
        Engine.Reset();
        Host.Start();
        Assert.Equal("Hints 10", Text("Txt_Hints"));
        Wait(1);
        var user = Rows("Select * from Userinfo").Single();
        Assert.Equal(("10", "0"), (user["GameStar"], user["TakeStar"]));
    }

    [Fact]
    public void FirstTapOpensTheTutorialOnceThenTheGame()
    {
        Host.Start();
        // The first tap opens the tutorial and sets HavePlay to InGame, so the next tap goes to
        // GameScene.
        Tap("Btn_TapToStart");
        Assert.Equal("GameSceneHelp", Engine.ActiveScene);
        Assert.Equal("InGame", PlayerPrefs.GetString("HavePlay"));
        Tap("Btn_Back");
        Tap("Btn_TapToStart");
        Assert.Equal("GameScene", Engine.ActiveScene);
    }

    [Fact]
    public void HelpOpensTheTutorial()
    {
        PlayerPrefs.SetString("HavePlay", "InGame");
        Host.Start();
        Tap("Btn_Help");
        Assert.Equal("GameSceneHelp", Engine.ActiveScene);
    }

    [Fact]
    public void ShareHandsAScreenshotAndTheLinkToTheShareSheet()
    {
        Host.Start();
        Tap("Btn_Share");
        // The screenshot is saved as ShareImg.png under persistent data and is passed to the share
        // sheet with the link.
        string shot = Path.Combine(Application.persistentDataPath, "ShareImg.png");
        Assert.True(File.Exists(shot));
        Assert.True(Printed("share: https://www.game-server.example/key=share with " + shot));
    }

    [Fact]
    public void RateOpensTheStorePage()
    {
        Host.Start();
        Tap("Btn_Rate");
        Assert.True(Printed("open URL: market://details?id=" + Application.identifier));
    }

    [Fact]
    public void ShopOpensOverTheHomeScreen()
    {
        Host.Start();
        Tap("Btn_Shop");
        // The shop layer is placed under Panel, over the home screen, and Btn_Close destroys it.
        Assert.Equal("Panel", Find("ShopLayer(Clone)").transform.parent.gameObject.name);
        Tap("Btn_Close");
        Assert.Null(Find("ShopLayer(Clone)"));
    }
}
