/*
 * Checks the shop: labels from store prices, purchases that go unpaid, are paid and checked by the
 * GameServer, or meet a stopped server, the rewarded advert, and restore. UnityPurchasing.TestPays
 * and TestPrices, cleared by Play, decide whether a purchase pays and what prices the store gives.
 * PiecesTests checks the shared screen pieces: the safe area, the background, blinking text, the
 * spinner, the wait layer and the moving tip.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : Play
{
    void OpenShop()
    {
        Host.Start();
        Wait(0.5f);
        Tap("Btn_Shop");
    }

    [Fact]
    public void StorePricesReplaceTheLabels()
    {
        UnityPurchasing.TestPrices["com.alvibex.gamestar100"] = "$0.99";
        OpenShop();
        // Only the 100-hint product has a price, so its label joins price and count while No Ads
        // keeps its text.
        Assert.Equal(("$0.99 (100)", "No Ads"), (Text("Txt_Star100"), Text("Txt_NotAD")));
    }

    [Fact]
    public void UnpaidPurchaseRemovesTheWaitLayerAndGrantsNothing()
    {
        OpenShop();
        // The wait layer shows while the purchase runs; unpaid, it goes within a second, with the
        // balance still 15 and no tip.
        Tap("Btn_Buy100");
        Assert.Equal(1, Count("LoadLayer(Clone)"));
        Wait(1);
        Assert.Equal((0, "Hints 15", null), (Count("LoadLayer(Clone)"), Text("Txt_Hints"), Tip));
    }

    [Fact]
    public void PaidPurchasesAreCheckedByTheServerSavedAndShown()
    {
        UnityPurchasing.TestPays = true;
        OpenShop();
        // The paid purchase is checked by PruchaseCheck.php, which grants 100 after a matching
        // random key, so 15 becomes 115.
        Tap("Btn_Buy100");
        Until(() => Tip != null);
        Assert.Equal(("Purchase success! Thank you for your support", "Hints 115"), (Tip, Text("Txt_Hints")));
        // No ads is granted as ShowAD 0, saved in Userinfo, and the banner is removed.
        Tap("Btn_NotAD");
        Until(() => Rows("Select * from Userinfo").Single()["ShowAD"] == "0");
        Wait(0.1f);
        Assert.True(Printed("advert: banner removed"));
        // With the server stopped the check fails, yet the wait layer is still removed.
        server.Stop();
        Tap("Btn_Buy100");
        Wait(1);
        Assert.Equal(0, Count("LoadLayer(Clone)"));
    }

    [Fact]
    public void RewardedAdvertIsCreditedAndNoneReadyShowsATip()
    {
        OpenShop();
        // Two taps in a row: the second finds no video ready and shows its tip, while the first is
        // credited 5 hints, taking 15 to 20.
        Tap("Btn_WatchAD");
        Tap("Btn_WatchAD");
        Assert.Equal("The video is in preparation!", Tip);
        Until(() => Text("Txt_Hints") == "Hints 20");
        Until(() => Tip == "Purchase success! Thank you for your support");
    }

    [Fact]
    public void RestoreHasNothingOnAndroidAndTheWaitLayerGoes()
    {
        OpenShop();
        Tap("Btn_Restore");
        Assert.Equal(0, Count("LoadLayer(Clone)"));
        // Restoring is not supported on Android, so the failure is printed and no wait layer
        // stays.
        Assert.True(Printed("RestorePurchases FAIL. Not supported on this platform. Current = Android"));
    }
}

public class PiecesTests : Play
{
    [Fact]
    public void PiecesWorkWhereTheirScreensUseThem()
    {
        // The safe area leaves 80 pixels above and below on a 720 by 1280 screen; Panel fills
        // exactly that, while Img_Bg still covers the whole screen.
        Screen.safeArea = new Rect(0, 80, 720, 1120);
        Host.Start();
        Assert.Equal(Screen.safeArea, Find("Panel").transform.ScreenRect);
        Rect background = Find("Img_Bg").transform.ScreenRect;
        Assert.True(background.x <= 0 && background.y <= 0 && background.width >= 720 && background.height >= 1280);
        // The tap-to-start text's alpha changes within 0.3 s, and the spinner's screen rect
        // changes within 0.1 s.
        float alpha = Find("Txt_TapToStart").GetComponent<UnityEngine.UI.Text>().color.a;
        Wait(0.3f);
        Assert.NotEqual(alpha, Find("Txt_TapToStart").GetComponent<UnityEngine.UI.Text>().color.a);
        Tap("Btn_Shop");
        Tap("Btn_Buy100");
        Rect spinner = Find("Img_Spin").transform.ScreenRect;
        Wait(0.1f);
        Assert.NotEqual(spinner, Find("Img_Spin").transform.ScreenRect);
        // Tapping the wait layer itself closes it.
        Tap("LoadLayer(Clone)");
        Assert.Equal(0, Count("LoadLayer(Clone)"));
        Tap("Btn_WatchAD");
        Tap("Btn_WatchAD");
        // The tip's screen y grows within 0.5 s, and 1.2 s later the tip is destroyed, which makes
        // the GameObject test false.
        GameObject tip = Find("GameTipLayer(Clone)");
        float rising = tip.transform.ScreenRect.y;
        Wait(0.5f);
        Assert.True(tip.transform.ScreenRect.y > rising);
        Wait(1.2f);
        Assert.False(tip);
    }
}
