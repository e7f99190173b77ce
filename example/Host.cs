// The engine host's part that a player's device would do: loads the first scene, runs frames, and
// turns typed taps, drags and waits into the engine's input.
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    public const float FrameTime = 0.02f;

    public static void Start()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene("HomeScene");
        // The first frame builds the scene, the second starts it.
        Engine.Frame(FrameTime);
        Engine.Frame(FrameTime);
    }

    /// <summary>Taps the n-th active button or toggle of that name (1 the first); false if none.</summary>
    public static bool Tap(string name, int n = 1)
    {
        GameObject target = Engine.Objects()
            .Where(g => g.name == name && (g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null))
            .Skip(n - 1).FirstOrDefault();
        if (target == null) return false;
        Toggle toggle = target.GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.isOn = !toggle.isOn;
            toggle.onValueChanged.Invoke();
        }
        else if (target.GetComponent<Button>().interactable)
        {
            target.GetComponent<Button>().onClick.Invoke();
        }
        return true;
    }

    /// <summary>A touch that begins at one screen point, moves to the other over a few frames, and ends there.</summary>
    public static void Drag(float x1, float y1, float x2, float y2)
    {
        const int steps = 5;
        Engine.Touch(TouchPhase.Began, new Vector2(x1, y1));
        Engine.Frame(FrameTime);
        for (int i = 1; i <= steps; i++)
        {
            Engine.Touch(TouchPhase.Moved, new Vector2(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps));
            Engine.Frame(FrameTime);
        }
        Engine.Touch(TouchPhase.Ended, new Vector2(x2, y2));
        Engine.Frame(FrameTime);
    }

    /// <summary>The screen: each active object with its rect on the screen, its text, and whether it is a button.</summary>
    public static string Show()
    {
        var screen = new StringBuilder();
        foreach (GameObject g in Engine.Objects())
        {
            int depth = 0;
            for (Transform t = g.transform.parent; t != null; t = t.parent) depth++;
            screen.Append(new string(' ', depth * 2)).Append(g.name).Append(' ').Append(g.transform.ScreenRect);
            if (g.GetComponent<Text>() != null) screen.Append(" \"").Append(g.GetComponent<Text>().text).Append('"');
            if (g.GetComponent<Button>() != null) screen.Append(g.GetComponent<Button>().interactable ? " [button]" : " [button, off]");
            if (g.GetComponent<Toggle>() != null) screen.Append(g.GetComponent<Toggle>().isOn ? " [toggle, on]" : " [toggle, off]");
            screen.AppendLine();
        }
        return screen.ToString();
    }
}
