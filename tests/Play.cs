// What every test shares: a fresh install (database, prefs, engine) and the game's server stand-in
// on a loopback port, and a player's taps, drags and waits on the host's scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable
{
    [ModuleInitializer]
    internal static void Setting()
    {
        Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
        Environment.SetEnvironmentVariable("LC_ALL", "en_US.UTF-8");
        // A test holds its pool thread while it runs the loop; the web requests and the server need others at once.
        System.Threading.ThreadPool.SetMinThreads(16, 16);
    }

    static int nextPort = 5200 + Environment.ProcessId % 1000;
    protected readonly GameServer server;

    protected Play()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        _ = HandleSQL.Instance;
        GlobalHandle.Instance.ExeSQL("Delete from Userinfo", null);
        GlobalHandle.Instance.ExeSQL("Delete from LockMe", null);
        UnityEngine.Purchasing.UnityPurchasing.TestPays = false;
        UnityEngine.Purchasing.UnityPurchasing.TestPrices.Clear();
        Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height);
        int port = nextPort++;
        server = new GameServer(port);
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + port);
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Stop();
    }

    /// <summary>Runs the loop, and on while a web request is unanswered, so that a cold start does not count.</summary>
    protected static void Wait(float seconds)
    {
        Engine.Run(seconds);
        for (int frames = 0; WWW.InFlight > 0 && frames < 500; frames++) Engine.Frame(Host.FrameTime);
        Engine.Run(0.1f);
    }

    /// <summary>Runs the loop until the condition holds, for at most the given seconds.</summary>
    protected static void Until(Func<bool> condition, float seconds = 10)
    {
        for (float t = 0; !condition(); t += Host.FrameTime)
        {
            Assert.True(t < seconds, "waited " + seconds + " s in vain");
            Engine.Frame(Host.FrameTime);
        }
    }

    protected static string Tip => Find("GameTipLayer(Clone)")?.transform.Find("Txt_Message").GetComponent<Text>().text;

    protected static void Tap(string name, int n = 1)
    {
        Assert.True(Host.Tap(name, n), "no button " + name);
        Wait(0.1f);
    }

    protected static GameObject Find(string name) => GameObject.Find(name);
    protected static int Count(string name) => Engine.Objects().Count(g => g.name == name);
    protected static string Text(string name) => Find(name).GetComponent<Text>().text;
    protected static bool Printed(string line) => Engine.Printed.Any(p => p != null && p.Contains(line));

    protected static List<Dictionary<string, string>> Rows(string sql)
    {
        var rows = new List<Dictionary<string, string>>();
        GlobalHandle.Instance.ExeSQL(sql, list => rows.AddRange(list.Cast<Dictionary<string, string>>().Where(r => r.Count > 0)));
        return rows;
    }

    /// <summary>Starts the game; with HavePlay set, the tap on the home screen opens GameScene.</summary>
    protected static void OpenGame()
    {
        PlayerPrefs.SetString("HavePlay", "InGame");
        Host.Start();
        Wait(0.5f);
        Tap("Btn_TapToStart");
        Wait(1.5f);
    }

    /// <summary>The centre of cell (x, y) on the screen.</summary>
    protected static Vector2 Cell(int x, int y, int cellNum)
    {
        Rect board = Find("Panel_Move").transform.ScreenRect;
        return new Vector2(board.x + board.width / 2 + board.width / (2 * cellNum) * (y - x), board.y + board.height / (2 * cellNum) * (x + y + 1));
    }

    /// <summary>Drags a block from the centre of cell (x, y) by that many cells in that turn, as the hints number them.</summary>
    protected static void Drag(int x, int y, int turn, float cells, int cellNum)
    {
        Rect board = Find("Panel_Move").transform.ScreenRect;
        float width = board.width, height = board.height;
        Vector2 from = Cell(x, y, cellNum);
        float angle = Mathf.Atan(height / width), length = cells * Mathf.Sqrt(width * width + height * height) / 2 / cellNum;
        float dx = length * Mathf.Cos(angle) * (turn == 1 || turn == 3 ? 1 : -1);
        float dy = length * Mathf.Sin(angle) * (turn == 1 || turn == 4 ? 1 : -1);
        Host.Drag(from.x, from.y, from.x + dx, from.y + dy);
    }

    /// <summary>Plays a level's answer, one "TDNXYXY," entry a move.</summary>
    protected static void PlayAnswer(string answer, int cellNum)
    {
        foreach (string move in answer.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            Drag(move[3] - '0', move[4] - '0', move[1] - '0', move[2] - '0', cellNum);
        }
    }
}
