// The start: does the engine's host part and no more. It sets the server host and the signed-in
// account, creates the GameSystem object, registers the scenes and prefabs, loads Connection and runs
// the player loop, reading one typed command a line without blocking it:
//   Method[@N] [args]  calls that public method on the N-th active component that has it
//   press LABEL | type TEXT | pick N | link URL | screen | quit
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Google;
using ImaginationOverflow.UniversalDeepLinking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public static void Main(string[] args)
    {
        // The first argument is the server host, defaulting to "localhost"; the second is the
        // signed-in account, and null when it is not given.
        Start(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : null);
        // The reader thread sets this flag at end of input or on a "quit" line, and the main
        // thread's RunUntil checks it. Because the thread is a background thread, it does not keep
        // the process alive on its own.
        bool quit = false;
        new Thread(() =>
        {
            // Typed commands stand for taps, which the engine takes on its main thread.
            SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);
            string line;
            // A "quit" line ends the loop here, so Command never receives it, and Ctrl+Z or Ctrl+D
            // (end of input) quits the same way.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                lock (EngineLoop.Sync)
                {
                    string output;
                    // Any exception from a command, such as First on an empty sequence or
                    // int.Parse on bad text, becomes a "Cannot do" line, so one bad command does
                    // not end the reader thread.
                    try { output = Command(line); }
                    catch (Exception e) { output = "Cannot do " + line.Trim() + ": " + e.Message; }
                    // Commands that return an empty string print nothing.
                    if (output.Length > 0) Console.WriteLine(output);
                }
            quit = true;
        }) { IsBackground = true }.Start();
        EngineLoop.RunUntil(() => quit, float.MaxValue);
    }

    /// <summary>
    /// The host and account are set, and the scene builders registered, before GameSystem is
    /// created and Connection is loaded, whose builder is one of those registered.
    /// </summary>
    public static void Start(string host, string account)
    {
        ENV.DNS_IP = host;
        GoogleSignIn.Account = account;
        Scenes.Register();
        new GameObject(ENV.GAME_SYSTEM_OBJ).AddComponent<GameController>();
        SceneManager.LoadScene(ENV.SCENE_CONNECTION);
    }

    public static string Command(string line)
    {
        // Splitting into at most two parts keeps spaces in the argument, so "press Start game"
        // gives the label "Start game".
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "screen": return Screen();
            case "press":
                // A button matches by its object name or by the text of its first Text in its
                // children, and only while it is interactable.
                Button button = Active<Button>().FirstOrDefault(b => b.interactable && (b.gameObject.name == arg || b.gameObject.GetComponentInChildren<Text>()?.text == arg));
                if (button == null) return "No button " + arg;
                button.onClick.Invoke();
                return "";
            case "type": Active<InputField>().First().text = arg; return "";
            case "pick": Active<Dropdown>().First().value = int.Parse(arg); return "";
            case "link": DeepLinkManager.Instance.Activate(arg); return "";
        }
        // "Next@2" gives the target "Next" with n = 2; with no @, n is 1.
        string[] target = words[0].Split('@');
        int n = target.Length > 1 ? int.Parse(target[1]) : 1;
        foreach (Component c in Active<Component>())
        {
            // Only methods with zero or one parameter qualify, and the overload whose parameter
            // count matches whether an argument was typed sorts first, so "DoAction x" picks the
            // one-parameter form.
            MethodInfo m = c.GetType().GetMethods().Where(x => x.Name == target[0] && x.GetParameters().Length <= 1)
                .OrderBy(x => x.GetParameters().Length == (arg == "" ? 0 : 1) ? 0 : 1).FirstOrDefault();
            // n counts down only on components that have such a method, so @N counts among those
            // components alone.
            if (m == null || --n > 0) continue;
            try
            {
                // The typed text is converted to the parameter's type, and a null or void result
                // prints as empty.
                return m.Invoke(c, m.GetParameters().Select(p => Convert.ChangeType(arg, p.ParameterType)).ToArray())?.ToString() ?? "";
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the called method is logged and gives empty output
                // instead of the "Cannot do" line.
                Debug.LogError(e.InnerException);
                return "";
            }
        }
        return "No active component has " + words[0];
    }

    // Active objects, the scene's first, then the debug console and the kept GameSystem.
    static IEnumerable<GameObject> Objects() =>
        GameObject.FindGameObjectsWithTag("Canvas").Concat(GameObject.FindGameObjectsWithTag("Debug"))
            .Append(GameObject.Find(ENV.GAME_SYSTEM_OBJ)).Where(g => g != null).SelectMany(Tree);

    /// <summary>
    /// Depth-first with each parent before its children; an inactive object is skipped along with
    /// its whole subtree, even children that are active themselves.
    /// </summary>
    static IEnumerable<GameObject> Tree(GameObject g) => !g.activeSelf ? Enumerable.Empty<GameObject>() :
        Enumerable.Range(0, g.transform.childCount).SelectMany(i => Tree(g.transform.GetChild(i).gameObject)).Prepend(g);

    static IEnumerable<T> Active<T>() => Objects().SelectMany(g => g.GetComponents<T>());

    /// <summary>
    /// Prints one line per listed object, indented two spaces per ancestor, with the details of its
    /// components after the name.
    /// </summary>
    static string Screen()
    {
        var text = new StringBuilder("Scene " + SceneManager.GetActiveScene().name);
        foreach (GameObject g in Objects())
        {
            text.Append('\n').Append(' ', Depth(g.transform) * 2).Append(g.name);
            // Rotation and height are printed only when they are nonzero.
            if (g.transform.eulerAngles.z != 0) text.Append(" rotation " + g.transform.eulerAngles.z);
            if (g.transform.position.y != 0) text.Append(" y " + g.transform.position.y);
            foreach (Component c in g.GetComponents<Component>())
            {
                // Newlines are escaped so that each object stays on one line.
                if (c is Text t) text.Append($" \"{t.text.Replace("\n", "\\n")}\"");
                if (c is Image i) text.Append($" [{i.sprite?.name}] fill {i.fillAmount}");
                if (c is Graphic gr && gr.color.a != 1) text.Append(" alpha " + gr.color.a);
                if (c is InputField f) text.Append($" input \"{f.text}\"");
                if (c is Dropdown d) text.Append($" options [{string.Join(", ", d.options.Select(o => o.text))}] value {d.value}");
                if (c is Selectable s && !s.interactable) text.Append(" (not interactable)");
                if (c is Light l) text.Append(l.enabled ? " light on" : " light off");
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// Counts ancestors, so a root gives 0 and its child gives 1.
    /// </summary>
    static int Depth(Transform t)
    {
        return t.parent == null ? 0 : Depth(t.parent) + 1;
    }
}
