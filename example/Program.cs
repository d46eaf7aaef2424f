/*
 * Drives a scene from a text script. Main sets up a camera and an inactive Start object holding
 * the components named on the command line, then reads standard input one line at a time and
 * passes each command to Execute. Execute builds objects and components, sets fields and
 * properties from text, feeds mouse, key, axis and touch input, runs frames and prints the scene.
 * Member, SetMember and Parse turn text into typed values, and Logger builds logging delegates for
 * events and delegates set from the script. Print, Values and Format turn the scene back into
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    /// <summary>
    /// FindType's search list: the GameClient and Stubs assemblies loaded by name, plus every
    /// assembly already in the domain, with Distinct dropping repeats; if either named assembly
    /// can't be loaded, Assembly.Load throws and Program fails to initialize.
    /// </summary>
    static readonly Type[] allTypes = new[] { "GameClient", "Stubs" }.Select(Assembly.Load)
        .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct().SelectMany(a => a.GetTypes()).ToArray();

    /// <summary>
    /// Always returns 0; a failing command prints an error line and the script goes on with the
    /// next line.
    /// </summary>
    public static int Main(string[] args)
    {
        Engine.LogWriter = line => Console.WriteLine("[log] " + line);
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 1, -10);
        camera.AddComponent<Camera>();
        var start = new GameObject("Start");
        start.SetActive(false);
        bool awake = false;
        foreach (string name in args)
        {
            AddComponent(start, name);
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                // Runs of spaces count as one separator. The line is trimmed and non-empty, so
                // w[0] always exists, while a command missing later words fails with an index
                // error that the catch below prints.
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // As in a loaded scene, the start components wake with their fields set: at the first command that does more than build.
                if (!awake && !new[] { "add", "set", "static", "onclick" }.Contains(w[0]))
                {
                    awake = true;
                    start.SetActive(true);
                }
                Execute(w);
            }
            catch (Exception e)
            {
                // A member called through reflection throws TargetInvocationException wrapping the
                // real exception, so one level is unwrapped to print the cause's message.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
            if (Engine.QuitRequested)
            {
                break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Maps a split line to its action. For example, "set Player/Gun Gun speed 2.5" finds the
    /// object at Player/Gun, takes its Gun component, looks up the instance member speed and parses
    /// "2.5" into it. The words after the member are rejoined with single spaces, so a value may
    /// hold spaces.
    /// </summary>
    static void Execute(string[] w)
    {
        switch (w[0])
        {
            case "add": AddComponent(Object(w[1], true), w[2]); break;
            case "set": SetMember(Member(w[2], w[3], false), Component(Object(w[1], false), w[2]), string.Join(" ", w.Skip(4))); break;
            case "static": SetMember(Member(w[1], w[2], true), null, string.Join(" ", w.Skip(3))); break;
            case "mouse": Input.SetMousePosition(Vec2(w[1], w[2])); break;
            case "press":
            case "release": Input.SetMouseButton(w.Length > 1 ? int.Parse(w[1]) : 0, w[0] == "press"); break;
            case "click":
                // Only the word right as the fourth word picks button 1; anything else gives
                // button 0. The press and the release each get their own Engine.Frame call, so
                // they fall on separate frames.
                int button = w.Length > 3 && w[3] == "right" ? 1 : 0;
                Input.SetMousePosition(Vec2(w[1], w[2]));
                Input.SetMouseButton(button, true);
                Engine.Frame();
                Input.SetMouseButton(button, false);
                Engine.Frame();
                break;
            case "uiclick": Engine.PointerClick(Object(w[1], false), Vector2.zero); break;
            // The target component is resolved now, but the method is looked up by name on its
            // runtime type only when the button fires, and is called with no arguments, so a bad
            // method name fails at click time rather than here.
            case "onclick": object target = Component(Object(w[2], false), w[3]); Object(w[1], false).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => target.GetType().GetMethod(w[4]).Invoke(target, null)); break;
            case "uidrag": Engine.PointerDrag(Object(w[1], false), Vec2(w[2], w[3]), Vec2(w[4], w[5]), w.Length > 6 ? int.Parse(w[6]) : 1); break;
            case "keydown":
            case "keyup": Input.SetKey(Enum.Parse<KeyCode>(w[1]), w[0] == "keydown"); break;
            case "axis": Input.SetAxis(w[1], Number(w[2])); break;
            case "wheel": Input.SetMouseScroll(new Vector2(0, Number(w[1]))); break;
            case "touch": Input.SetTouch(int.Parse(w[1]), Vec2(w[2], w[3])); break;
            case "untouch": Input.ReleaseTouch(int.Parse(w[1])); break;
            case "run": Engine.RunFrames(w.Length > 1 ? int.Parse(w[1]) : 1); break;
            case "wait": Wait(int.Parse(w[1])); break;
            case "print": Print(); break;
            default: throw new ArgumentException("unknown command " + w[0]);
        }
    }

    /// <summary>
    /// With make false, returns the object at path or throws. With make true, missing objects are
    /// created from the leaf up: for "UI/Panel/Button" with nothing there, it creates Button, then
    /// calls itself for "UI/Panel", which creates Panel and then the root UI. Each child keeps its
    /// local position when parented.
    /// </summary>
    static GameObject Object(string path, bool make)
    {
        GameObject found = FindPath(path);
        if (found != null || !make)
        {
            return found ?? throw new ArgumentException("no object " + path);
        }
        int slash = path.LastIndexOf('/');
        var go = new GameObject(path.Substring(slash + 1));
        if (slash > 0)
        {
            go.transform.SetParent(Object(path.Substring(0, slash), true).transform, false);
        }
        return go;
    }

    /// <summary>
    /// The first segment is matched against root names and the rest goes to Transform.Find. When
    /// several roots share the name, each is tried in turn until one holds the rest of the path;
    /// null when none does.
    /// </summary>
    static GameObject FindPath(string path)
    {
        string[] parts = path.Split('/');
        foreach (Transform root in Engine.Roots())
        {
            if (root.name == parts[0])
            {
                Transform t = parts.Length == 1 ? root : root.Find(string.Join("/", parts.Skip(1)));
                if (t != null)
                {
                    return t.gameObject;
                }
            }
        }
        return null;
    }

    static Type FindType(string name)
    {
        return allTypes.FirstOrDefault(t => t.FullName == name) ?? allTypes.FirstOrDefault(t => t.Name == name)
            ?? throw new ArgumentException("no type " + name);
    }

    /// <summary>
    /// Adds the component, then gives each null field that is public or marked SerializeField an
    /// empty value, walking the component's type and its bases until a type from the engine's own
    /// assembly is reached.
    /// </summary>
    static void AddComponent(GameObject go, string typeName)
    {
        Component c = go.AddComponent(FindType(typeName));
        for (Type t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null)
                {
                    Type ft = f.FieldType;
                    // Only null fields are touched, so initializer values are kept. Strings become
                    // empty, arrays zero-length, and lists and [Serializable] classes get a new
                    // instance (non-public constructors allowed); delegate and UnityEngine.Object
                    // fields stay null.
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (typeof(IList).IsAssignableFrom(ft) || (ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(UnityEngine.Object).IsAssignableFrom(ft))) f.SetValue(c, Activator.CreateInstance(ft, true));
                }
            }
        }
    }

    static object Component(GameObject go, string typeName)
    {
        // ?? binds tighter than ?:, so the throw covers only the GetComponent branch; the name
        // GameObject returns the object itself.
        return typeName == "GameObject" ? go : (object)go.GetComponent(FindType(typeName)) ?? throw new ArgumentException(go.name + " has no " + typeName);
    }

    /// <summary>
    /// BaseType is walked because GetField and GetProperty don't return private members declared on
    /// base classes. At each level a field wins over a property of the same name, and the nearest
    /// level wins overall.
    /// </summary>
    static MemberInfo Member(string typeName, string name, bool isStatic)
    {
        Type type = typeName == "GameObject" ? typeof(GameObject) : FindType(typeName);
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
        for (Type t = type; t != null; t = t.BaseType)
        {
            MemberInfo m = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
            if (m != null)
            {
                return m;
            }
        }
        throw new ArgumentException(typeName + " has no " + name);
    }

    static void SetMember(MemberInfo m, object target, string text)
    {
        var f = m as FieldInfo;
        var p = m as PropertyInfo;
        Type type = f != null ? f.FieldType : p.PropertyType;
        if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type))
        {
            // An event gets a listener that logs its calls.
            MethodInfo add = type.GetMethod("AddListener");
            // The listener's delegate type is AddListener's parameter type, and its label is the
            // value text rather than the member name.
            add.Invoke(f != null ? f.GetValue(target) : p.GetValue(target), new object[] { Logger(add.GetParameters()[0].ParameterType, text) });
        }
        else if (f != null)
        {
            f.SetValue(target, Parse(type, text, m.Name));
        }
        else
        {
            p.SetValue(target, Parse(type, text, m.Name));
        }
    }

    static object Parse(Type type, string text, string label)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(LayerMask)) return (LayerMask)int.Parse(text);
        // Numbers are read as double with invariant culture and then converted, which rounds to
        // even for integer types: "2.5" gives 2 and "3.5" gives 4.
        if (type.IsPrimitive) return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type);
        // Vector-like values are comma-separated numbers such as "1,2,3". A missing z is 0 and a
        // missing alpha 1, and Quaternion takes three Euler angles in degrees.
        float[] n = type.IsValueType ? text.Split(',').Select(Number).ToArray() : null;
        if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
        if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
        if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
        if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
        if (typeof(Delegate).IsAssignableFrom(type)) return Logger(type, label);
        if (text == "null") return null;
        if (text.StartsWith("view:")) return Resources.Load(text.Substring(5), typeof(GameObject));
        if (type == typeof(Mesh)) return new Mesh { name = text };
        if (type == typeof(Material)) return new Material(Shader.Find(text));
        // Otherwise the text is an object path: the value is the GameObject itself when the type
        // accepts it, else that object's component of the type. Failing that, a public static
        // Find(string) on the type is used if it has one.
        GameObject go = FindPath(text);
        if (go != null) return type.IsInstanceOfType(go) ? go : go.GetComponent(type);
        MethodInfo find = type.GetMethod("Find", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) });
        return find != null ? find.Invoke(null, new object[] { text }) : throw new ArgumentException("no object " + text);
    }

    /// <summary>
    /// Builds a delegate of any delegate type with expression trees: one parameter per Invoke
    /// parameter, each boxed to object and passed as an array to LogCall with label. For example, a
    /// UnityAction&lt;float&gt; labelled onValue, called with 0.5, logs "onValue(0.5)".
    /// </summary>
    static Delegate Logger(Type type, string label)
    {
        ParameterExpression[] ps = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        Expression args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
        Expression call = Expression.Call(typeof(Program).GetMethod(nameof(LogCall), BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(label), args);
        return Expression.Lambda(type, call, ps).Compile();
    }

    static void LogCall(string label, object[] args)
    {
        Debug.Log(label + "(" + string.Join(", ", args.Select(Details)) + ")");
    }

    /// <summary>
    /// Null, strings, value types and engine objects are formatted directly. Any other object is
    /// shown as its type name and its public properties, as TypeName { A = 1, B = "x" }.
    /// </summary>
    static string Details(object a)
    {
        if (a == null || a is string || a.GetType().IsValueType || a is UnityEngine.Object)
        {
            return Format(a);
        }
        return a.GetType().Name + " { " + string.Join(", ", a.GetType().GetProperties().Select(p => p.Name + " = " + Format(p.GetValue(a)))) + " }";
    }

    /// <summary>Runs frames, a millisecond apart, for ms milliseconds of real time (for servers to answer).</summary>
    static void Wait(int ms)
    {
        // Real time, not frame time, bounds the loop, so the number of frames run depends on how
        // long each takes; a quit request ends it early.
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end && !Engine.QuitRequested)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static Vector2 Vec2(string x, string y)
    {
        return new Vector2(Number(x), Number(y));
    }

    static void Print()
    {
        Console.WriteLine("scene at frame " + Time.frameCount + ", time " + Time.time.ToString("0.###", CultureInfo.InvariantCulture) + ":");
        foreach (Transform root in Engine.Roots())
        {
            Print(root, "  ");
        }
        foreach (string drawn in GUI.Drawn)
        {
            Console.WriteLine("  GUI " + drawn);
        }
        foreach (string drawn in Gizmos.Drawn.Concat(Debug.Lines))
        {
            Console.WriteLine("  drawn " + drawn);
        }
        foreach (string entity in Unity.Entities.World.EntityLines())
        {
            Console.WriteLine("  " + entity);
        }
    }

    /// <summary>
    /// Works depth-first: each level adds two spaces of indent, and components are listed before
    /// children. Transform is skipped because its position is already on the object line.
    /// </summary>
    static void Print(Transform t, string indent)
    {
        Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " at " + t.position
            + (t is RectTransform rt ? " anchored " + rt.anchoredPosition : ""));
        foreach (Component c in t.gameObject.GetComponents<Component>())
        {
            if (c is Transform)
            {
                continue;
            }
            Console.WriteLine(indent + "  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            foreach (string value in Values(c))
            {
                Console.WriteLine(indent + "    " + value);
            }
        }
        foreach (Transform child in t)
        {
            Print(child, indent + "  ");
        }
    }

    /// <summary>
    /// Lists public instance fields and readable non-indexed properties declared on the component's
    /// type and its bases, stopping before MonoBehaviour, Behaviour, Component or UIBehaviour.
    /// Delegates and UnityEvents are left out, and seen keeps only the first, most derived member
    /// of a name, so a member hidden with new is listed once.
    /// </summary>
    static IEnumerable<string> Values(Component c)
    {
        var seen = new HashSet<string>();
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(UIBehaviour); t = t.BaseType)
        {
            foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                object v;
                if (m is FieldInfo f) v = f.GetValue(c);
                else if (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0) v = Get(p, c);
                else continue;
                if (!(v is Delegate) && !(v is UnityEngine.Events.UnityEventBase) && seen.Add(m.Name))
                {
                    yield return m.Name + " = " + Format(v);
                }
            }
        }
    }

    /// <summary>The property's value, or what its getter throws (as the inspector shows it).</summary>
    static object Get(PropertyInfo p, Component c)
    {
        try
        {
            return p.GetValue(c);
        }
        catch (TargetInvocationException e)
        {
            // The exception's type name is returned as a string, so Format prints it in quotes.
            return e.InnerException.GetType().Name;
        }
    }

    static string Format(object v)
    {
        // A destroyed engine object compares false, so it prints null just like a real null.
        if (v == null || (v is UnityEngine.Object o && !o)) return "null";
        // Floats keep up to four decimals: 1.23456 prints as 1.2346.
        if (v is float f) return f.ToString("0.####", CultureInfo.InvariantCulture);
        if (v is LayerMask mask) return mask.value.ToString();
        if (v is RaycastHit hit) return hit.collider == null ? "no hit" : "hit " + hit.collider.name + " at " + hit.point;
        // Strings are handled before IEnumerable so they are not listed character by character.
        if (v is string s) return "\"" + s + "\"";
        if (v is Mesh mesh) return mesh.name + " (Mesh, " + mesh.vertices.Length + " vertices" + string.Concat(mesh.colors.GroupBy(c => c).Select(g => ", " + g.Count() + " " + g.Key)) + ")";
        if (v is UnityEngine.Object uo) return uo.name + " (" + uo.GetType().Name + ")";
        if (v is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
