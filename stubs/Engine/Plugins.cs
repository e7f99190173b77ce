// Stand-ins for the share plug-in (NativeShare) and for the game's advert wrapper (HandleAdmob)
// over the advert network. Neither is rebuilt: each prints what it would do. One rewarded advert
// is kept loaded: showing it uses it up, and a moment later the reward runs and the next loads.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    string text;
    readonly List<string> files = new List<string>();
    public void SetText(string shareText) => text = shareText;
    public void AddFile(string path) => files.Add(path);
    public void Share() => Debug.Log("share: " + text + " with " + string.Join(", ", files));
}

public class HandleAdmob
{
    public static HandleAdmob Instance { get; } = new HandleAdmob();
    bool rewardLoaded;

    public void RegAdmob()
    {
        if (rewardLoaded) return;
        rewardLoaded = true;
        Debug.Log("advert: rewarded advert loaded");
    }

    public void ShowBannerAD() => Debug.Log("advert: banner shown");
    public void RemoveBannerAD() => Debug.Log("advert: banner removed");
    public void ShowFullScreenAD() => Debug.Log("advert: full-screen advert shown");

    public bool ShowRewardAD(Action reward, MonoBehaviour who)
    {
        if (!rewardLoaded) return false;
        rewardLoaded = false;
        Debug.Log("advert: rewarded advert plays");
        who.StartCoroutine(Rewarded(reward));
        return true;
    }

    IEnumerator Rewarded(Action reward)
    {
        yield return new WaitForSeconds(1f);
        rewardLoaded = true;
        Debug.Log("advert: reward earned, next rewarded advert loaded");
        reward();
    }
}
