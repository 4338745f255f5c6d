// The start: does the engine's part. It builds the scenes in code (Scenes.cs), loads the Bedroom,
// runs frames at 30 a second of game time and reads one command a line from standard input:
//   <object path> <Method> [argument]   a tap on a UI button wired to that method (SendMessage;
//                                       the argument an integer when it parses)
//   click <object path>                 a pointer click, as on a level button
//   drag <object path> <dx>             moves that object by dx along x, as a finger dragging a
//                                       scroll view's content
//   wait <seconds>                      runs that much game time
//   look [object path]                  prints the active objects under it with their Text
//   quit                                OnApplicationQuit, then exit; so does the end of input
// Taps are ignored while the EventSystem is disabled, as in Unity. Each command runs one frame.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Bedroom");
        Engine.Run(1f);
        Engine.Broadcast("OnApplicationFocus", true);

        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            try { Execute(line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Debug.LogException(e); }
            Engine.Step();
        }
        if (!Engine.quitRequested) Application.Quit();
    }

    static void Execute(string[] words)
    {
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "quit":
                Application.Quit();
                return;
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            case "look":
                foreach (GameObject g in words.Length > 1 ? new[] { Find(words[1]) } : SceneManager.GetActiveScene().GetRootGameObjects())
                    if (g != null) Look(g.transform, 0);
                return;
        }

        string path = words[0] == "click" || words[0] == "drag" ? words[1] : words[0];
        GameObject target = Find(path);
        GameObject events = GameObject.Find("EventSystem");
        if (target == null) Console.WriteLine("(no active object " + path + ")");
        else if (events == null || !events.GetComponent<EventSystem>().enabled) Console.WriteLine("(input is off, tap ignored)");
        else if (words[0] == "click")
        {
            IPointerClickHandler handler = target.GetComponent<IPointerClickHandler>();
            if (handler == null) Console.WriteLine("(nothing to click on " + words[1] + ")");
            else handler.OnPointerClick(new PointerEventData(events.GetComponent<EventSystem>()));
        }
        else if (words[0] == "drag") target.transform.localPosition += new Vector3(float.Parse(words[2], CultureInfo.InvariantCulture), 0, 0);
        else if (words.Length < 2) Console.WriteLine("(which method?)");
        else if (words.Length < 3) target.SendMessage(words[1]);
        else target.SendMessage(words[1], int.TryParse(words[2], out int number) ? number : (object)words[2]);
    }

    /// <summary>An active object by path: the first name anywhere, then children, "CommonUI/_basicPrompt".</summary>
    static GameObject Find(string path)
    {
        string[] names = path.Split('/', 2);
        GameObject first = GameObject.Find(names[0]);
        if (first == null || names.Length == 1) return first;
        Transform t = first.transform.Find(names[1]);
        return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
    }

    static void Look(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        Text text = t.GetComponent<Text>();
        Console.WriteLine(new string(' ', depth * 2) + t.name + (text != null && text.text != string.Empty ? ": " + text.text : string.Empty));
        foreach (Transform child in t) Look(child, depth + 1);
    }
}
