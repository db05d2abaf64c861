// The program's start: plays Unity's part for the game's scripts. Builds the menu scene (Scenes),
// then reads commands from standard input until it ends (README.md, ../shared/DESIGN.md):
//   wait S | send OBJECT METHOD [ARG] | key CODE | axis NAME VALUE | tilt X | touch X Y PHASE [X2 Y2 PHASE2]
//   mouse X Y down|hold|up | type OBJECT TEXT | trigger OBJECT OTHER [exit] | gesture EVENT [X Y [TOUCHES [DISTANCE]]]
//   print OBJECT COMPONENT.MEMBER
// Objects are GameObject.Find paths (an inactive one by its full path); a name with spaces goes in
// double quotes. `send B onClick` clicks button B, as Unity's event system would: only an enabled,
// interactable button active in the hierarchy. `type` sets the text of such an input field to the rest
// of the line. `print - TYPE.MEMBER` prints a static member (the game's own type first).
// `key`, `touch` and `mouse` run the one frame they are for; `wait` runs frames, then says what is shown.
// When the input ends, or the game quits, the behaviours get OnApplicationQuit.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static void Main()
    {
        Scenes.Launch();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var args = Regex.Matches(line, Token).Select(m => m.Value.Trim('"')).ToArray();
            if (args.Length == 0 || args[0].StartsWith("#")) continue;
            try { Run(args, line); }
            catch (Exception e) { Console.WriteLine("Error: " + line.Trim() + ": " + (e is TargetInvocationException ? e.InnerException : e).Message); }
        }
        Host.Quit();
    }

    const string Token = "\"[^\"]*\"|\\S+";

    static void Run(string[] a, string line)
    {
        switch (a[0])
        {
            case "wait": Host.Run(Number(a[1])); Console.WriteLine(Scenes.Describe()); break;
            case "send": Send(Find(a[1]), a[2], a.Length > 3 ? a[3] : null); break;
            case "key": Host.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Host.Frame(); break;
            case "axis": Host.SetAxis(a[1], Number(a[2])); break;
            case "tilt": Host.SetAcceleration(new Vector3(Number(a[1]), 0, 0)); break;
            case "touch":
                Host.SetTouches(Enumerable.Range(0, a.Length / 3).Select(i => new Touch
                {
                    fingerId = i, position = new Vector2(Number(a[3 * i + 1]), Number(a[3 * i + 2])),
                    phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), a[3 * i + 3], true), deltaTime = 1f / 60,
                }).ToArray());
                Host.Frame();
                break;
            case "mouse":
                Host.SetMouse(new Vector3(Number(a[1]), Number(a[2]), 0), a[3] != "up");
                Host.Frame();
                break;
            case "type":
                var field = Find(a[1]).GetComponent<InputField>() ?? throw new ArgumentException("no InputField on " + a[1]);
                if (Usable(field, "typed")) field.text = Regex.Replace(line, "^\\s*\\S+\\s+(" + Token + ")\\s?", "");
                break;
            case "trigger":
                string message = a.Length > 3 && a[3] == "exit" ? "OnTriggerExit2D" : "OnTriggerEnter2D";
                GameObject one = Find(a[1]), other = Find(a[2]);
                Message(one, message, other.GetComponent<Collider2D>());
                Message(other, message, one.GetComponent<Collider2D>());
                break;
            case "gesture":
                var gesture = new Gesture();
                if (a.Length > 3) gesture.position = new Vector2(Number(a[2]), Number(a[3]));
                gesture.touchCount = a.Length > 4 ? (int)Number(a[4]) : 1;
                if (a.Length > 5) gesture.twoFingerDistance = Number(a[5]);
                if (!EasyTouch.Raise(a[1], gesture)) throw new ArgumentException("unknown event " + a[1]);
                break;
            case "print": Console.WriteLine(a[1] + " " + a[2] + " = " + Show(Print(a[1], a[2]))); break;
            default: throw new ArgumentException("unknown command");
        }
    }

    /// <summary>SendMessage to an object that has a receiver, as physics sends only to those.</summary>
    static void Message(GameObject go, string message, object arg)
    {
        if (go.GetComponents<MonoBehaviour>().Any(b => b.GetType().GetMethods(Members).Any(m => m.Name == message)))
            go.SendMessage(message, arg);
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>GameObject.Find, else an inactive object by its full path from a root.</summary>
    static GameObject Find(string path)
    {
        var go = GameObject.Find(path);
        if (go != null) return go;
        int slash = path.IndexOf('/');
        foreach (var root in Resources.FindObjectsOfTypeAll<Transform>().Where(t => t.parent == null && t.name == (slash < 0 ? path : path.Substring(0, slash))))
        {
            var found = slash < 0 ? root : root.Find(path.Substring(slash + 1));
            if (found != null) return found.gameObject;
        }
        throw new ArgumentException("no object " + path);
    }

    /// <summary>Calls the public method on the first component that has one taking the argument given;
    /// a member with an Invoke() (a Button's onClick) is invoked, as a click would.</summary>
    static void Send(GameObject go, string name, string arg)
    {
        foreach (var component in go.GetComponents<Component>())
        {
            foreach (var method in component.GetType().GetMethods().Where(m => m.Name == name))
            {
                var ps = method.GetParameters();
                if ((arg == null ? 0 : 1) > ps.Length || ps.Skip(arg == null ? 0 : 1).Any(p => !p.IsOptional)) continue;
                var values = ps.Select(p => p.HasDefaultValue ? p.DefaultValue : Type.Missing).ToArray();
                if (arg != null) values[0] = Argument(arg, ps[0].ParameterType);
                method.Invoke(component, values);
                return;
            }
            var member = (MemberInfo)component.GetType().GetField(name) ?? component.GetType().GetProperty(name);
            if (member != null && arg == null)
            {
                var value = member is FieldInfo f ? f.GetValue(component) : ((PropertyInfo)member).GetValue(component);
                var invoke = value?.GetType().GetMethod("Invoke", Type.EmptyTypes);
                if (invoke != null)
                {
                    if (!(component is Selectable button) || Usable(button, "clicked")) invoke.Invoke(value, null);
                    return;
                }
            }
        }
        throw new ArgumentException("no public " + name + " on " + go.name);
    }

    /// <summary>Whether Unity's event system would reach the control; if not, says so in one line.</summary>
    static bool Usable(Selectable control, string what)
    {
        string why = !control.gameObject.activeInHierarchy ? "inactive" : !control.enabled ? "disabled" : !control.interactable ? "not interactable" : null;
        if (why != null) Console.WriteLine("Not " + what + ": " + control.name + " is " + why);
        return why == null;
    }

    static object Argument(string arg, Type type)
    {
        if (type == typeof(string)) return arg;
        if (type == typeof(bool)) return bool.Parse(arg);
        if (type.IsEnum) return Enum.Parse(type, arg, true);
        if (type.IsPrimitive) return Convert.ChangeType(Number(arg), type, CultureInfo.InvariantCulture);
        var go = Find(arg);
        return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
    }

    /// <summary>A component of the object (or "GameObject", or a static class) and a dotted member path.</summary>
    static object Print(string objectPath, string what)
    {
        var parts = what.Split('.');
        object target = null;
        Type type = null;
        if (objectPath != "-")
        {
            var go = Find(objectPath);
            target = parts[0] == "GameObject" ? go : (object)go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0]);
            if (target == null) throw new ArgumentException("no " + parts[0] + " on " + objectPath);
        }
        else
        {
            type = new[] { typeof(Game).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).SelectMany(asm => asm.GetTypes()).FirstOrDefault(t => t.Name == parts[0]);
            if (type == null) throw new ArgumentException("no type " + parts[0]);
        }
        foreach (var member in parts.Skip(1))
        {
            type = target != null ? target.GetType() : type;
            var field = type.GetField(member, Members);
            var property = field == null ? type.GetProperty(member, Members) : null;
            if (field == null && property == null) throw new ArgumentException("no member " + member + " on " + type.Name);
            target = field != null ? field.GetValue(target) : property.GetValue(target);
            if (target == null) break;
        }
        return target;
    }

    static string Show(object value)
    {
        if (value == null) return "null";
        if (value is string) return (string)value;
        if (value is UnityEngine.Object obj) return obj.name;
        if (value is System.Collections.IEnumerable list) return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
