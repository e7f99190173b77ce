// Stand-in for the game's web server, which is not rebuilt: an HttpListener on 127.0.0.1 that keeps
// its users in memory and answers each page from its form fields in the shape the game reads. Its
// levels come from levels.json beside it. Usage: GameServer PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

public class GameServer
{
    class User { public int UserID, HelpStar = 15, ShowAD = 1; }

    // Hints and adverts that each Check grants.
    static readonly Dictionary<string, Action<User>> grants = new Dictionary<string, Action<User>>
    {
        ["WatchAD"] = user => user.HelpStar += 5,
        ["com.alvibex.gamestar100"] = user => user.HelpStar += 100,
        ["com.alvibex.notad"] = user => user.ShowAD = 0,
    };

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, User> usersByUid = new Dictionary<string, User>();
    readonly Dictionary<(string, string), string> randKeys = new Dictionary<(string, string), string>();
    readonly JsonArray levels = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "levels.json"))).AsArray();

    public static void Main(string[] args)
    {
        new GameServer(int.Parse(args[0]));
        Console.WriteLine("game server stand-in on http://127.0.0.1:" + args[0]);
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public GameServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public void Stop() => listener.Close();

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string answer;
            lock (usersByUid) answer = Answer(context.Request.Url.Segments.Last(), HttpUtility.ParseQueryString(body));
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    string Answer(string page, System.Collections.Specialized.NameValueCollection form)
    {
        User user;
        switch (page)
        {
            case "LoginGame.php":
                if (!usersByUid.TryGetValue(form["UID"], out user))
                {
                    usersByUid[form["UID"]] = user = new User { UserID = usersByUid.Count + 1 };
                }
                return Values(user);
            case "GameSpend.php":
                usersByUid.TryGetValue(form["UID"], out user);
                int taken = user == null ? 0 : Math.Min(user.HelpStar, int.Parse(form["SpendStar"]));
                if (user != null) user.HelpStar -= taken;
                return Json(new { State = 0, data = new { UserID = user?.UserID ?? 0, SpendStar = taken } });
            case "RequestLevelInfo.php":
                return Json(new { State = 0, data = levels.Skip(int.Parse(form["LevelBegin"])) });
            case "getRandKey.php":
                return randKeys[(form["UserID"], form["RandWord"])] = Guid.NewGuid().ToString("N");
            case "PruchaseCheck.php":
                user = usersByUid.Values.FirstOrDefault(u => u.UserID.ToString() == form["UserID"]);
                if (user == null || !grants.ContainsKey(form["Check"] ?? "")
                    || !randKeys.TryGetValue((form["UserID"], form["Check"]), out string key) || key != form["RandKey"])
                {
                    return Json(new { State = 1 });
                }
                randKeys.Remove((form["UserID"], form["Check"]));
                grants[form["Check"]](user);
                return Values(user);
            default:
                return null;
        }
    }

    static string Values(User user) => Json(new { State = 0, data = new { user.UserID, user.HelpStar, user.ShowAD } });
    static string Json(object value) => JsonSerializer.Serialize(value);
}
