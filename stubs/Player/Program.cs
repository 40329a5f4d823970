// Stands in for the Unity player: the frame loop in real time and the typed commands of DESIGN.md.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
    static void Main()
    {
        Scenes.Register();
        Host.LoadScene(0);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, resume = 0;
        int frames = 0;
        while (!Host.HasQuit)
        {
            // A command after two frames at least: what it showed has started, as once drawn in Unity.
            string line;
            if (clock.Elapsed.TotalSeconds >= resume && ++frames > 2 && lines.TryTake(out line))
            {
                frames = 0;
                try { resume = clock.Elapsed.TotalSeconds + Run(line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)); }
                catch (Exception e) { Console.WriteLine("? " + (e.InnerException ?? e).Message); }
            }
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            Host.Frame((float)(now - last));
            last = now;
        }
        // The process ends as the Unity player's does: the SDK threads still blocked in serial reads end with it
        // (Environment.Exit would wait for them on Mono).
        Console.Out.Flush();
        _exit(0);
    }

    [DllImport("libc")]
    static extern void _exit(int status);

    // Runs one command; returns the seconds to wait before the next one.
    static float Run(string[] w)
    {
        if (w.Length == 0) return 0;
        string arg = w.Length > 1 ? w[1] : null;
        switch (w[0])
        {
            // The listeners are called directly, with no EventSystem raycast, so unlike a click in
            // Unity this one reaches a button even when another element covers it.
            case "click": Find(arg).GetComponent<Button>().onClick.Invoke(); break;
            // Only the first component that implements the handler is called here, whereas Unity's
            // EventSystem calls every such component on the object.
            case "enter": Find(arg).GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData()); break;
            case "exit": Find(arg).GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData()); break;
            case "key": Input.PressKey(Key(arg)); break;
            case "hold": Input.SetKey(Key(arg), true); break;
            case "release": Input.SetKey(Key(arg), false); break;
            case "axis": Input.SetAxis(arg, float.Parse(w[2], CultureInfo.InvariantCulture)); break;
            case "wait": return float.Parse(arg, CultureInfo.InvariantCulture);
            case "show": Show(); break;
            case "load":
                int index;
                if (int.TryParse(arg, out index)) SceneManager.LoadScene(index); else SceneManager.LoadScene(arg);
                break;
            case "quit": Application.Quit(); break;
            case "set":
            case "call":
                int dot = arg.LastIndexOf('.');
                Type type = typeof(MCT.Variables).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes())
                    .First(t => t.Name == arg.Substring(0, dot) || t.FullName == arg.Substring(0, dot));
                string member = arg.Substring(dot + 1);
                object target = typeof(Object).IsAssignableFrom(type) ? ((Array)typeof(Object).GetMethod("FindObjectsOfType")
                    .MakeGenericMethod(type).Invoke(null, null)).Cast<object>().FirstOrDefault() : null;
                const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                if (w[0] == "set")
                {
                    var field = type.GetField(member, any);
                    var property = type.GetProperty(member, any);
                    if (field != null) field.SetValue(target, Convert(w[2], field.FieldType));
                    else property.SetValue(target, Convert(w[2], property.PropertyType));
                    break;
                }
                var method = type.GetMethods(any).First(m => m.Name == member && m.GetParameters().Length == w.Length - 2);
                var result = method.Invoke(method.IsStatic ? null : target,
                    method.GetParameters().Select((p, i) => Convert(w[i + 2], p.ParameterType)).ToArray());
                if (method.ReturnType != typeof(void)) Console.WriteLine(result);
                break;
            default: Console.WriteLine("? unknown command " + w[0]); break;
        }
        return 0;
    }

    static GameObject Find(string name)
    {
        var go = GameObject.Find(name);
        if (go == null) throw new ArgumentException("no active object " + name);
        return go;
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    static object Convert(string value, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // The screen: each active object that shows something (its text, colour when not white, fill, fade), one line per
    // object with children, its childless children on the same line.
    static void Show()
    {
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            Show(root, "");
    }

    static void Show(Transform t, string indent)
    {
        var children = t.Cast<Transform>().Where(c => c.gameObject.activeSelf).ToList();
        string line = Shown(t) + string.Concat(children.Where(c => c.childCount == 0 && Shown(c) != null).Select(c => " " + c.name + Shown(c)));
        if (line != "") Console.WriteLine(indent + t.name + line);
        foreach (var child in children.Where(c => c.childCount > 0)) Show(child, indent + "  ");
    }

    static string Shown(Transform t)
    {
        var text = t.GetComponent<Text>();
        var image = t.GetComponent<Image>();
        var group = t.GetComponent<CanvasGroup>();
        if (!image && !(text && text.text != "")) return null;
        return (text && text.text != "" ? " \"" + text.text + "\"" : "")
            + (image && !image.color.Equals(Color.white) ? " #" + ColorUtility.ToHtmlStringRGB(image.color) : "")
            + (image && image.fillAmount < 1 ? " fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : "")
            + (group && group.alpha < 1 ? " alpha " + group.alpha.ToString("0.00", CultureInfo.InvariantCulture) : "");
    }
}
