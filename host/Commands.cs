/*
 * Runs one text command at a time against the game world that Engine drives, and returns what it
 * prints. Run splits the line into words, dispatches on the lowercased first word, and turns any
 * exception into an "error: ..." line instead of letting it escape. Objects are looked up by name
 * or path suffix in Engine.Objects, preferring active ones and falling back to "(Clone)" names.
 * The show commands read UI state, fields and properties through reflection, then format and wrap
 * them into text. Run also compares the scene and its first object before and after a command, so
 * it can report a scene change that a click or a frame caused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Battlehub.HorizonBending;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's commands: the player's input, the frames and what is on screen. Run takes one
/// command line and returns its output (empty when there is none); Debug.Log lines go to
/// Debug.LogHandler as they come.
/// </summary>
public static class Commands
{
    /// <summary>
    /// The level range in the text comes from Scenes.LevelCount, so it stays in step with the
    /// scenes RegisterAll registers.
    /// </summary>
    public static readonly string Help =
        "load SCENE            load a scene (Garage, TrackMenu, Level1..Level" + Scenes.LevelCount + ")\n" +
        "frames N              run N frames of 1/60 s\n" +
        "click NAME [N]        click the active button of that name (the N-th of them, from 1)\n" +
        "set NAME VALUE        set a slider or scrollbar (number) or a toggle (true/false)\n" +
        "press NAME            hold an on-screen control (GasButton, BrakeButton, LeftButton, RightButton)\n" +
        "release NAME          let go of it\n" +
        "axis NAME VALUE       set an input axis (Vertical, Horizontal) to -1..1\n" +
        "key NAME              press a key for the next frame (e.g. Escape)\n" +
        "speed KMH             give the player's car that forward speed\n" +
        "enter NAME            the player's car drives into that trigger (OnTriggerEnter)\n" +
        "hit NAME              the player's car hits that object (OnCollisionEnter)\n" +
        "send OBJECT METHOD [ARGS]  call a public method of a component on OBJECT and print what it returns\n" +
        "                      (refused for OnCoinsPurchased, OnRewardedAdReward and ProcessPurchase:\n" +
        "                      only a paid purchase or a finished rewarded ad pays coins)\n" +
        "show                  the screen: every active UI object with its text, value or state\n" +
        "show NAME             an object's position, active flag and components' state\n" +
        "platform NAME         set Application.platform (LinuxPlayer, Android, IPhonePlayer, ...)\n" +
        "help                  this list;  quit  ends the host\n" +
        "NAME is an object's name or the end of its path (Parent/Child); a name not found is\n" +
        "also tried as NAME(Clone). Arguments with spaces go in double quotes.";

    public static string Run(string line)
    {
        List<string> args = split(line);
        // A blank line or one whose first word starts with '#' gives no output, so command scripts
        // can hold comment lines.
        if (args.Count == 0 || args[0].StartsWith("#"))
        {
            return "";
        }
        try
        {
            // A scene load destroys every object of the scene before, the first one too.
            string sceneBefore = Engine.ActiveSceneName;
            // Only the first object is kept. If it is destroyed, the scene was replaced, even when
            // it was reloaded under the same name.
            GameObject first = null;
            foreach (GameObject go in Engine.Objects)
            {
                first = go;
                break;
            }
            string command = args[0].ToLowerInvariant();
            string output = run(command, args);
            // ReferenceEquals skips the check for an empty scene. !first uses UnityEngine.Object's
            // overloaded truth test, which is false for a destroyed object. A load already prints
            // its own "loaded" line, so only other commands, such as a click whose handler loads a
            // scene, add one here.
            if (command != "load" && (Engine.ActiveSceneName != sceneBefore || (!ReferenceEquals(first, null) && !first)))
            {
                output += (output.Length > 0 ? "\n" : "") + "loaded " + Engine.ActiveSceneName;
            }
            return output;
        }
        catch (TargetInvocationException ex)
        {
            // Thrown by the game code a send called.
            return "error: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
            // Argument errors from need, find, the parsers, flag and playerCar all end here as one
            // "error: message" line.
            return "error: " + ex.Message;
        }
    }

    static string run(string command, List<string> args)
    {
        switch (command)
        {
            case "help":
                return Help;
            case "load":
                need(args, 1);
                Engine.LoadScene(args[1]);
                // Reports "loaded NAME" only when the active scene now has the asked name.
                // Otherwise it prints nothing, and Run adds no line for a load either.
                return Engine.ActiveSceneName == args[1] ? "loaded " + args[1] : "";
            case "frames":
                need(args, 1);
                // A negative or zero count runs no frames. A count that is not a number throws
                // FormatException, which Run reports.
                int frames = int.Parse(args[1], CultureInfo.InvariantCulture);
                for (int i = 0; i < frames; i++)
                {
                    Engine.Frame();
                }
                return "";
            case "click":
                return click(args);
            case "set":
                return set(args);
            case "press":
            case "release":
                need(args, 1);
                // Only an active object with an EventTrigger qualifies, and the pointer data is
                // empty because the triggers Scenes.Pedal builds ignore it.
                EventTrigger trigger = component<EventTrigger>(args[1], true);
                if (command == "press")
                {
                    trigger.OnPointerDown(new PointerEventData());
                }
                else
                {
                    trigger.OnPointerUp(new PointerEventData());
                }
                return "";
            case "axis":
                need(args, 2);
                Input.SetAxis(args[1], number(args[2]));
                return "";
            case "key":
                need(args, 1);
                // The key name is matched case-insensitively, so "escape" works. An unknown name
                // throws ArgumentException.
                Input.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), args[1], true));
                return "";
            case "speed":
                need(args, 1);
                Transform car = playerCar();
                // km/h is turned into m/s along the car's facing: "speed 90" sets a velocity of 25
                // m/s forward, replacing any velocity the car had.
                car.GetComponent<Rigidbody>().velocity = car.forward * (number(args[1]) / 3.6f);
                return "";
            case "enter":
                need(args, 1);
                // The collider may sit on an inactive object, and it is passed to every
                // OnTriggerEnter on the car's object through SendMessage.
                Collider collider = component<Collider>(args[1], false);
                playerCar().gameObject.SendMessage("OnTriggerEnter", collider);
                return "";
            case "hit":
                need(args, 1);
                Transform other = find(args[1], false, null).transform;
                playerCar().gameObject.SendMessage("OnCollisionEnter", new Collision(other, other.position));
                return "";
            case "send":
                return send(args);
            case "show":
                return args.Count > 1 ? showObject(args[1]) : showScreen();
            case "platform":
                need(args, 1);
                Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[1], true);
                return "";
            default:
                return "error: unknown command '" + args[0] + "' (help lists the commands)";
        }
    }

    static string click(List<string> args)
    {
        need(args, 1);
        // The count is 1-based: "click YesButton 2" takes the second active YesButton in creation
        // order.
        int number = args.Count > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 1;
        // The filter skips same-named objects without a Button, such as a Text child.
        Button button = find(args[1], true, g => g.GetComponent<Button>() != null, number).GetComponent<Button>();
        if (!button.IsInteractable())
        {
            return args[1] + " is not interactable";
        }
        // Invoking onClick runs every listener directly, in the order they were added.
        button.onClick.Invoke();
        return "";
    }

    static string set(List<string> args)
    {
        need(args, 2);
        GameObject go = find(args[1], true, g => g.GetComponent<Slider>() != null || g.GetComponent<Scrollbar>() != null || g.GetComponent<Toggle>() != null);
        Selectable control = go.GetComponent<Selectable>();
        if (!control.IsInteractable())
        {
            return args[1] + " is not interactable";
        }
        // A Slider is checked first, then a Scrollbar; anything else that passed the filter is a
        // Toggle.
        if (control is Slider slider)
        {
            slider.value = number(args[2]);
        }
        else if (control is Scrollbar scrollbar)
        {
            scrollbar.value = number(args[2]);
        }
        else
        {
            ((Toggle)control).isOn = flag(args[2]);
        }
        return "";
    }

    /// <summary>The methods that pay coins, which only the store's and the ad network's answers call.</summary>
    static readonly string[] Paying = { "OnCoinsPurchased", "OnRewardedAdReward", "ProcessPurchase" };

    /// <summary>
    /// Calls the first public method of that name and argument count, on any component of the
    /// object, whose parameters the arguments convert to.
    /// </summary>
    static string send(List<string> args)
    {
        need(args, 2);
        // Refused by method name alone, before the object is even looked up.
        if (Array.IndexOf(Paying, args[2]) >= 0)
        {
            return "error: send does not call " + args[2] + ": only a paid purchase or a finished rewarded ad pays coins";
        }
        GameObject go = find(args[1], false, null);
        // The arguments after the object and method names; for "send Car setSpeed 3" the count is
        // 1.
        int count = args.Count - 3;
        foreach (Component c in go.GetComponents<Component>())
        {
            // Static methods are included and called with a null target. Overloads and components
            // are tried in order until one accepts the arguments.
            foreach (MethodInfo method in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != args[2] || parameters.Length != count)
                {
                    continue;
                }
                object[] values = new object[count];
                bool converted = true;
                // Conversion stops at the first argument that fails, and that method is skipped
                // for the next candidate.
                for (int i = 0; i < count && converted; i++)
                {
                    converted = convert(args[i + 3], parameters[i].ParameterType, out values[i]);
                }
                if (!converted)
                {
                    continue;
                }
                object result = method.Invoke(method.IsStatic ? null : c, values);
                // A void method prints nothing; any other return value goes through format, so a
                // null or destroyed object prints "null".
                return method.ReturnType == typeof(void) ? "" : format(result);
            }
        }
        // Reached when no public method of that name and count, on any component, accepts all the
        // arguments.
        return "error: " + go.name + " has no public method " + args[2] + " taking " + count + " argument(s) like those";
    }

    static bool convert(string text, Type type, out object value)
    {
        value = null;
        try
        {
            // A UnityAction argument becomes a callback that logs the text, so its call shows up
            // as a Debug.Log line. A GameObject, Transform or Component argument is looked up by
            // name, inactive objects included.
            if (type == typeof(string)) value = text;
            else if (type == typeof(int)) value = int.Parse(text, CultureInfo.InvariantCulture);
            else if (type == typeof(float)) value = number(text);
            else if (type == typeof(bool)) value = flag(text);
            else if (type.IsEnum) value = Enum.Parse(type, text, true);
            else if (type == typeof(UnityAction)) value = (UnityAction)(() => Debug.Log(text));
            else if (type == typeof(GameObject)) value = find(text, false, null);
            else if (type == typeof(Transform)) value = find(text, false, null).transform;
            else if (typeof(Component).IsAssignableFrom(type)) value = find(text, false, g => g.GetComponent(type) != null).GetComponent(type);
            else return false;
            return true;
        }
        catch (Exception)
        {
            // A parse or lookup failure makes this method a non-match rather than an error.
            return false;
        }
    }

    // ---------------------------------------------------------------- show

    static string showScreen()
    {
        StringBuilder output = new StringBuilder();
        foreach (GameObject go in Engine.Objects)
        {
            // Only active root objects whose names start with "Canvas" are walked, which covers
            // the "Canvas" and "CanvasGroup" roots Scenes builds.
            if (go.transform.parent == null && go.name.StartsWith("Canvas") && go.activeInHierarchy)
            {
                showUI(go.transform, output);
            }
        }
        // Each UI line ends in '\n'; the last one is trimmed so Program prints no blank line.
        return output.ToString().TrimEnd('\n');
    }

    static void showUI(Transform t, StringBuilder output)
    {
        // An inactive object hides its whole subtree, since its children are never visited.
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        string state = uiState(t);
        if (state != null)
        {
            string path = pathOf(t.gameObject);
            // "CanvasGroup/Canvas/NextCarButton" prints as "Canvas/NextCarButton".
            if (path.StartsWith("CanvasGroup/"))
            {
                path = path.Substring("CanvasGroup/".Length);
            }
            // A line looks like: Canvas/TopPanelImage/MyCarsButton [button] "My Cars".
            output.Append(path).Append(state).Append('\n');
        }
        foreach (Transform child in t)
        {
            showUI(child, output);
        }
    }

    /// <summary>What a UI object shows, or null for an object with no UI component. A button's
    /// "Text" child is shown on the button's line.</summary>
    static string uiState(Transform t)
    {
        Text text = t.GetComponent<Text>();
        if (text != null && t.parent != null)
        {
            // Searches from the parent upward, so a Text anywhere under a button is checked
            // against that button's label.
            Button owner = t.parent.GetComponentInParent<Button>();
            if (owner != null && buttonLabel(owner.transform) == text)
            {
                // The label is printed on its button's line, so it gets no line of its own.
                return null;
            }
        }
        StringBuilder state = new StringBuilder();
        Selectable selectable = t.GetComponent<Selectable>();
        // The first matching kind wins. An EventTrigger counts as a hold control, and an Image
        // counts only when no Text shares its object.
        if (selectable is Button)
        {
            state.Append(" [button");
        }
        else if (selectable is Slider slider)
        {
            state.Append(" [slider ").Append(format(slider.value));
        }
        else if (selectable is Scrollbar scrollbar)
        {
            state.Append(" [scrollbar ").Append(format(scrollbar.value));
        }
        else if (selectable is Toggle toggle)
        {
            state.Append(" [toggle ").Append(toggle.isOn ? "on" : "off");
        }
        else if (t.GetComponent<EventTrigger>() != null)
        {
            state.Append(" [hold control");
        }
        else if (t.GetComponent<Image>() != null && text == null)
        {
            state.Append(" [image");
        }
        if (state.Length > 0)
        {
            // The interactable note goes inside the brackets: " [slider 0.5, not interactable]".
            if (selectable != null && !selectable.IsInteractable())
            {
                state.Append(", not interactable");
            }
            state.Append(']');
        }
        if (selectable is Button)
        {
            // A button shows its label's text rather than a Text of its own.
            text = buttonLabel(t);
        }
        if (text != null)
        {
            state.Append(" \"").Append(text.text).Append('"');
        }
        Image image = t.GetComponent<Image>();
        // Images add their colour only when it is not plain white.
        if (image != null && image.color != Color.white)
        {
            state.Append(" color=").Append(image.color);
        }
        // Scale is shown only for an object that already has something to show.
        if (state.Length > 0 && t.localScale != Vector3.one)
        {
            state.Append(" scale=").Append(t.localScale);
        }
        return state.Length > 0 ? state.ToString() : null;
    }

    /// <summary>The text a button shows: the first active Text under it.</summary>
    static Text buttonLabel(Transform button)
    {
        // GetComponentsInChildren includes the button itself, so its own Text is skipped below.
        foreach (Text text in button.GetComponentsInChildren<Text>())
        {
            if (text.transform != button)
            {
                return text;
            }
        }
        return null;
    }

    static string showObject(string name)
    {
        GameObject go = find(name, false, null);
        StringBuilder output = new StringBuilder();
        // An object can be active itself yet inactive because a parent is inactive; the three
        // wordings tell these cases apart.
        output.Append(pathOf(go)).Append(go.activeInHierarchy ? " (active)" : go.activeSelf ? " (inactive: a parent is inactive)" : " (inactive)");
        if (go.tag != "Untagged")
        {
            output.Append(" tag=").Append(go.tag);
        }
        // A UI object's place on the screen is not kept here, only its scale (the bars, the animations).
        Transform t = go.transform;
        // Objects under a root whose name starts with "Canvas" are UI: their positions are left
        // out.
        if (!t.root.name.StartsWith("Canvas"))
        {
            output.Append("\n  position=").Append(t.position).Append(" rotation=").Append(t.eulerAngles)
                .Append(" localPosition=").Append(t.localPosition).Append(" localScale=").Append(t.localScale);
        }
        else if (t.localScale != Vector3.one)
        {
            output.Append("\n  localScale=").Append(t.localScale);
        }
        if (t.childCount > 0)
        {
            List<string> children = new List<string>();
            // Every child is listed, with inactive ones marked.
            foreach (Transform child in t) children.Add(child.name + (child.gameObject.activeSelf ? "" : " (inactive)"));
            output.Append('\n').Append(wrap("  children: ", children));
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            // The Transform is skipped because its values are already on the lines above.
            if (c is Transform)
            {
                continue;
            }
            List<string> items = new List<string>();
            members(c, items);
            if (c is Renderer renderer)
            {
                // sharedMaterials is read, so no material instance is made. Each material's
                // colours and floats go into one braced item.
                foreach (Material material in renderer.sharedMaterials)
                {
                    List<string> values = new List<string>();
                    foreach (KeyValuePair<string, Color> color in material.Colors) values.Add(color.Key + "=" + format(color.Value));
                    foreach (KeyValuePair<string, float> value in material.Floats) values.Add(value.Key + "=" + format(value.Value));
                    items.Add("material " + material.name + " {" + string.Join(" ", values) + "}");
                }
            }
            if (c is CollectibleManager)
            {
                // The horizon-bending curvature is static, so it is printed alongside the
                // component that has an instance.
                items.Add("HB.curvature=" + format(HB.curvature));
            }
            output.Append('\n').Append(wrap("  " + c.GetType().Name + ": ", items));
        }
        return output.ToString();
    }

    /// <summary>
    /// Public fields of a game component; public fields and properties of an engine component,
    /// except the ones that make material instances and the ones every component has.
    /// </summary>
    static void members(object target, List<string> items)
    {
        // Engine components are those defined in the same assembly as Component.
        bool engineType = target.GetType().Assembly == typeof(Component).Assembly;
        // Walks from the component's own type up its base types, stopping at Component or
        // MonoBehaviour, which are not listed.
        for (Type type = target.GetType(); type != typeof(Component) && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // UnityEvent fields are left out; listeners are not printed.
                if (!typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                {
                    items.Add(field.Name + "=" + format(field.GetValue(target)));
                }
            }
            if (!engineType && type != typeof(Behaviour))
            {
                continue;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Write-only and indexed properties, isActiveAndEnabled, and material-typed
                // properties are skipped.
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.Name == "isActiveAndEnabled"
                    || typeof(Material).IsAssignableFrom(property.PropertyType) || property.PropertyType == typeof(Material[]))
                {
                    continue;
                }
                try
                {
                    // A property whose getter throws is left out of the list.
                    items.Add(property.Name + "=" + format(property.GetValue(target)));
                }
                catch (Exception)
                {
                }
            }
        }
        if (!engineType && target is Behaviour behaviour)
        {
            items.Add("enabled=" + format(behaviour.enabled));
        }
    }

    static string format(object value)
    {
        // A destroyed Unity object is not null by reference but tests false, and it prints "null"
        // too.
        if (value == null || (value is UnityEngine.Object o && !o))
        {
            return "null";
        }
        // Up to three decimals, with trailing zeros dropped: 0.5f prints "0.5" and 1.23456f prints
        // "1.235".
        if (value is float f) return f.ToString("0.###", CultureInfo.InvariantCulture);
        if (value is bool b) return b ? "true" : "false";
        // Strings and Unity objects are handled before IEnumerable. A string enumerates its chars,
        // and a Transform enumerates its children.
        if (value is string s) return "\"" + s + "\"";
        if (value is UnityEngine.Object named) return named.name;
        if (value is IEnumerable list)
        {
            List<string> parts = new List<string>();
            foreach (object item in list) parts.Add(format(item));
            if (parts.Count > 8)
            {
                // Long sequences are shortened: 12 items print as "[12 items, last: x, y, z]".
                return "[" + parts.Count + " items, last: " + string.Join(", ", parts.GetRange(parts.Count - 3, 3)) + "]";
            }
            return "[" + string.Join(", ", parts) + "]";
        }
        Type type = value.GetType();
        if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != type)
        {
            List<string> parts = new List<string>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) parts.Add(field.Name + "=" + format(field.GetValue(value)));
            if (parts.Count == 0)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) parts.Add(property.Name + "=" + format(property.GetValue(value)));
            }
            return "{" + string.Join(" ", parts) + "}";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Items are joined with ", ". Before an item that would make the current line longer than 108
    /// characters, a new line indented six spaces starts.
    /// </summary>
    static string wrap(string head, List<string> items)
    {
        StringBuilder output = new StringBuilder(head);
        int lineStart = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0 && output.Length - lineStart + items[i].Length > 108)
            {
                output.Append(",\n      ");
                // lineStart points to the start of the indent, so the six spaces count toward the
                // new line's length.
                lineStart = output.Length - 6;
            }
            else if (i > 0)
            {
                output.Append(", ");
            }
            output.Append(items[i]);
        }
        return output.ToString();
    }

    // ---------------------------------------------------------------- lookups

    /// <summary>
    /// The first object (in creation order) whose name is name, or whose path ends with name when
    /// it holds a '/', that passes the filter: an active one first, else (unless activeOnly) an
    /// inactive one; then the same for name + "(Clone)". With number n, the n-th active one.
    /// </summary>
    static GameObject find(string name, bool activeOnly, Func<GameObject, bool> filter, int number = 1)
    {
        // The plain name is tried first. "(Clone)" is tried only when nothing matched at all,
        // which reaches copies of prefabs.
        foreach (string candidate in new[] { name, name + "(Clone)" })
        {
            List<GameObject> active = new List<GameObject>();
            GameObject inactive = null;
            foreach (GameObject go in Engine.Objects)
            {
                // A leading "/" is added on both sides, so "Cars/Coupe" matches
                // "CarHolderManager/Cars/Coupe" but not "MyCars/Coupe". A name without '/' must
                // match exactly.
                bool matches = candidate.Contains("/") ? ("/" + pathOf(go)).EndsWith("/" + candidate) : go.name == candidate;
                if (!matches || (filter != null && !filter(go)))
                {
                    continue;
                }
                if (go.activeInHierarchy)
                {
                    active.Add(go);
                }
                else if (inactive == null)
                {
                    // Only the first inactive match is kept; it is used only when no active match
                    // exists.
                    inactive = go;
                }
            }
            if (active.Count >= number)
            {
                return active[number - 1];
            }
            // Too few active matches is an error even when inactive ones exist, and "(Clone)" is
            // not tried.
            if (active.Count > 0)
            {
                throw new ArgumentException("only " + active.Count + " active " + name);
            }
            if (inactive != null)
            {
                if (activeOnly)
                {
                    throw new ArgumentException(name + " is not active");
                }
                return inactive;
            }
        }
        // Reached only when neither the name nor name(Clone) matched.
        throw new ArgumentException("no object " + name + " in scene '" + Engine.ActiveSceneName + "'");
    }

    static T component<T>(string name, bool activeOnly) where T : Component
    {
        return find(name, activeOnly, g => g.GetComponent<T>() != null).GetComponent<T>();
    }

    static Transform playerCar()
    {
        // The car comes from CarHolderManager's static instance; either a missing manager or no
        // selected car gives the error below.
        Transform car = CarHolderManager.ins == null ? null : CarHolderManager.ins.getSelectedCar();
        if (car == null)
        {
            throw new InvalidOperationException("no player car in scene '" + Engine.ActiveSceneName + "' (the cars are set up in a race or garage scene's first frame)");
        }
        return car;
    }

    static string pathOf(GameObject go)
    {
        // The path is built root first: "Canvas/TuningPanel/UpgradeButton".
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            path = t.name + "/" + path;
        }
        return path;
    }

    static float number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static bool flag(string text)
    {
        // Case-insensitive: true, on or 1, and false, off or 0; anything else throws.
        switch (text.ToLowerInvariant())
        {
            case "true": case "on": case "1": return true;
            case "false": case "off": case "0": return false;
            default: throw new FormatException("'" + text + "' is not true or false");
        }
    }

    static void need(List<string> args, int count)
    {
        // count is the number of words after the command, since args[0] is the command itself.
        if (args.Count < count + 1)
        {
            throw new ArgumentException(args[0] + " needs " + count + " argument(s) (help lists the commands)");
        }
    }

    /// <summary>Words separated by spaces; double quotes keep spaces in a word.</summary>
    static List<string> split(string line)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        // A null line is treated as empty and gives no words.
        foreach (char c in line ?? "")
        {
            if (c == '"')
            {
                // A quote toggles quoting and starts a word, so "" gives an empty word and ab"c d"
                // gives "abc d".
                quoted = !quoted;
                word = word ?? new StringBuilder();
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (word != null) words.Add(word.ToString());
                word = null;
            }
            else
            {
                (word = word ?? new StringBuilder()).Append(c);
            }
        }
        if (word != null) words.Add(word.ToString());
        return words;
    }
}
