/*
 * Reads typed lines and turns each into one action on the running Unity player. Execute splits a
 * line into a command word, a first argument and the rest, and hands them to Run, which dispatches
 * to a handler. Every UI handler finds a live component by name or path with Find, acts on it
 * directly or by sending pointer events, and then steps the engine so listeners and layout react
 * before the next command. Screen and its helpers print the active hierarchy, pruned to objects
 * that show text or a control. Exceptions from handlers are reported and the loop continues.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace PlayerHost
{
    /// <summary>
    /// The user's typed commands: step the frame loop, act on what the screen shows (a button,
    /// a toggle, an input field, a slider, a swipe, a key), print the screen, send the app to the
    /// background and back, raise a cheat detector, quit; a line it does not know goes to the
    /// in-game console.
    /// A command that can't be done says so, and the loop goes on.
    /// </summary>
    public sealed class Commands
    {
        /// <summary>
        /// Where command replies, usage errors and screen dumps are written.
        /// </summary>
        private readonly TextWriter _out;
        /// <summary>
        /// The untouched typed line, saved by Execute so the default branch can pass the whole
        /// line, original case included, to the in-game console.
        /// </summary>
        private string _line;

        public Commands(TextWriter output) { _out = output; }

        /// <summary>Runs one typed line; false when the user quits.</summary>
        public bool Execute(string line)
        {
            // The split count of 3 keeps spaces inside the third part, so "type Name hello world"
            // gives command "type", arg "Name" and rest "hello world".
            var parts = (line ?? string.Empty).Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            var arg = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : null;
            _line = line;
            try
            {
                // Only the command word is lowercased; arguments keep their case because object
                // names are compared ordinally.
                return Run(parts[0].ToLowerInvariant(), arg, rest);
            }
            catch (Exception e)
            {
                // A script that throws in a handler is logged, as Unity logs it, and the loop goes on.
                Engine.ReportException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                // Handlers invoked through reflection by Pointer(GameObject, string, ...) throw
                // TargetInvocationException, which is unwrapped above so the script's own
                // exception is reported. The loop goes on unless the engine has asked to quit.
                return !Engine.QuitRequested;
            }
        }

        private bool Run(string command, string arg, string rest)
        {
            switch (command)
            {
                case "help": Help(); break;
                case "step": Engine.StepFrames(Number(arg, 1)); break;
                case "wait": Engine.StepSeconds(Seconds(arg)); break;
                // The name is rejoined with a single space so names with spaces work: "click Play
                // Button" looks up "Play Button". Runs of spaces collapse to one, because of
                // RemoveEmptyEntries.
                case "click": Click(arg == null ? null : (rest == null ? arg : arg + " " + rest)); break;
                case "toggle": Toggle(arg, rest); break;
                case "type": Type(arg, rest); break;
                case "slide": Slide(arg, rest); break;
                case "drag": Drag(arg, rest); break;
                case "key": Key(arg); break;
                case "hold": Hold(arg, rest); break;
                case "screen": _out.Write(Screen()); break;
                case "cheat":
                    // Raise reports whether a detector by that name was active; a step only runs
                    // when it was, so the detection gets processed.
                    if (CodeStage.AntiCheat.Detectors.DetectorBase.Raise(arg)) Engine.Step();
                    else _out.WriteLine("no active cheat detector named " + (arg ?? "(none)"));
                    break;
                case "pause": Engine.Pause(true); Engine.Step(); break;
                case "resume": Engine.Pause(false); Engine.Step(); break;
                // Returns false directly rather than reading QuitRequested, so "quit" always ends
                // the loop.
                case "quit": Engine.Quit(); return false;
                default:
                    // A line the player does not know goes to the in-game console, which logs its answer.
                    if (!PribeZa.Debuger.Console.Execute(_line)) _out.WriteLine("unknown command: " + command + " (type 'help')");
                    break;
            }
            // A command can end the app indirectly, for example a clicked quit button, so the
            // engine's quit flag decides whether to keep reading.
            return !Engine.QuitRequested;
        }

        private void Help()
        {
            _out.WriteLine("step [N]            run N frames (default 1; a frame is " + Engine.FrameTime + " s)");
            _out.WriteLine("wait S              run S simulated seconds");
            _out.WriteLine("click NAME[#N]      tap the button (or toggle) on the (Nth) object named NAME");
            _out.WriteLine("toggle NAME [on|off] switch the toggle named NAME");
            _out.WriteLine("type NAME TEXT      type TEXT into the input field named NAME");
            _out.WriteLine("slide NAME VALUE    move the slider named NAME to VALUE");
            _out.WriteLine("drag NAME DX        drag across the object named NAME by DX pixels");
            _out.WriteLine("key KEY             press a key (Escape, J, ...)");
            _out.WriteLine("hold NAME S [DX DY] touch the control named NAME for S seconds (dragging by DX, DY pixels)");
            _out.WriteLine("screen              print the active scene: active objects and their texts");
            _out.WriteLine("pause / resume      send the app to the background / bring it back");
            _out.WriteLine("cheat NAME          a cheat detector (speedhack, injection, obscured) detects");
            _out.WriteLine("quit                leave");
            _out.WriteLine("any other line      goes to the in-game console; its commands:");
            // The console writes its own command list after the player's list.
            PribeZa.Debuger.Console.Execute("help");
        }

        private int Number(string s, int fallback)
        {
            int n;
            // A missing, unparsable, zero or negative count falls back: "step", "step x" and "step
            // 0" each run one frame.
            return s != null && int.TryParse(s, out n) && n > 0 ? n : fallback;
        }

        private float Seconds(string s)
        {
            float f;
            // Invariant culture makes "0.5" parse the same under any system locale.
            if (s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f > 0f) return f;
            _out.WriteLine("wait needs a number of seconds");
            // Zero is passed on to StepSeconds after the usage message.
            return 0f;
        }

        /// <summary>The active object that the name (or the end of its path) names, holding a
        /// component of the type (one that handles the pointer event, when named); NAME#N is the
        /// N-th of them on the screen, from the top (rows and cards made from one template share
        /// their names).</summary>
        private static T Find<T>(string name, Type handler = null) where T : Behaviour
        {
            // A null or empty name finds nothing, and each caller then prints its "no active ..."
            // message.
            if (string.IsNullOrEmpty(name)) return null;
            int hash = name.LastIndexOf('#'), n;
            // The lambda captures the variable name, not its value, so after the reassignment
            // below it compares against the name with "#N" removed. PathOf starts with "/", so
            // "Panel/Play" matches "/Canvas/Panel/Play" but not "/Canvas/MyPanel/Play".
            Func<T, bool> named = c => c.isActiveAndEnabled && (handler == null || handler.IsInstanceOfType(c))
                && (c.gameObject.name == name || PathOf(c.transform).EndsWith("/" + name, StringComparison.Ordinal));
            // With no '#', a '#' in first place, or a suffix that is not a positive integer, the
            // whole text, '#' included, is matched as a plain name.
            if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out n) || n < 1)
                return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(named);
            name = name.Substring(0, hash);
            // The indexed form walks the roots from Engine.Roots in hierarchy order, so "Row#3" is
            // the third matching component in that walk. Components under inactive objects are
            // left out.
            return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<T>()).Where(named).Skip(n - 1).FirstOrDefault();
        }

        private void Click(string name)
        {
            var button = Find<Button>(name);
            if (button != null)
            {
                if (!button.IsInteractable()) { _out.WriteLine(name + " is not interactable"); return; }
                button.OnPointerClick(null);
                Pointer<IPointerClickHandler>(button.gameObject, h => h.OnPointerClick(new PointerEventData(null)));
                Engine.Step();
                return;
            }
            var toggle = Find<UnityEngine.UI.Toggle>(name);
            // A name that matches no button but does match a toggle is flipped, as "click" on a
            // toggle would be.
            if (toggle != null) { Toggle(name, null); return; }
            // This fallback reaches scripts that take clicks without being a Button, such as
            // tappable cards.
            var area = Find<MonoBehaviour>(name, typeof(IPointerClickHandler));
            if (area != null) { Pointer<IPointerClickHandler>(area.gameObject, h => h.OnPointerClick(new PointerEventData(null))); Engine.Step(); return; }
            _out.WriteLine("no active button named " + (name ?? "(none)"));
        }

        private void Toggle(string name, string state)
        {
            var toggle = Find<UnityEngine.UI.Toggle>(name);
            if (toggle == null) { _out.WriteLine("no active toggle named " + (name ?? "(none)")); return; }
            if (!toggle.IsInteractable()) { _out.WriteLine(name + " is not interactable"); return; }
            // Any state other than exactly "on" or "off", including none, flips the toggle as a
            // tap would.
            if (state == "on") toggle.isOn = true;
            else if (state == "off") toggle.isOn = false;
            else toggle.OnPointerClick(null);
            Engine.Step();
        }

        private void Type(string name, string text)
        {
            var field = Find<InputField>(name);
            if (field == null) { _out.WriteLine("no active input field named " + (name ?? "(none)")); return; }
            if (!field.IsInteractable()) { _out.WriteLine(name + " is not interactable"); return; }
            // A null text, as in "type Name" with nothing after it, becomes an empty string.
            field.Type(text ?? string.Empty);
            Engine.Step();
        }

        private void Slide(string name, string value)
        {
            var slider = Find<Slider>(name);
            float v;
            if (slider == null) { _out.WriteLine("no active slider named " + (name ?? "(none)")); return; }
            // The value is checked before interactability, so "slide Name abc" reports the missing
            // value even on a disabled slider.
            if (value == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) { _out.WriteLine("slide needs a value"); return; }
            if (!slider.IsInteractable()) { _out.WriteLine(name + " is not interactable"); return; }
            // Unity's Slider setter clamps the value to the slider's range and notifies its
            // listeners.
            slider.value = v;
            Engine.Step();
        }

        private void Drag(string name, string dx)
        {
            var area = Find<MonoBehaviour>(name, typeof(IDragHandler));
            float x;
            if (area == null) { _out.WriteLine("no active object to drag named " + (name ?? "(none)")); return; }
            if (dx == null || !float.TryParse(dx, NumberStyles.Float, CultureInfo.InvariantCulture, out x)) { _out.WriteLine("drag needs a distance"); return; }
            // Only one horizontal OnDrag is sent, with delta (DX, 0) and no begin or end drag
            // events.
            Pointer<IDragHandler>(area.gameObject, h => h.OnDrag(new PointerEventData(null) { delta = new Vector2(x, 0f), dragging = true }));
            Engine.Step();
        }

        /// <summary>A pointer event reaches every handler of its kind on the object, as the event
        /// system sends it.</summary>
        private static void Pointer<T>(GameObject target, Action<T> send) where T : class
        {
            // The handlers are copied into an array first, so a handler that adds or removes
            // components during the call does not disturb the loop. Only MonoBehaviours are
            // checked.
            foreach (var handler in target.GetComponents<MonoBehaviour>().OfType<T>().ToArray()) send(handler);
        }

        private void Key(string name)
        {
            KeyCode key;
            // The key name is case-insensitive: "escape" gives KeyCode.Escape. Enum.TryParse also
            // accepts a numeric value.
            if (name == null || !Enum.TryParse(name, true, out key)) { _out.WriteLine("unknown key: " + (name ?? "(none)")); return; }
            Input.Press(key);
            Engine.Step();
        }

        /// <summary>A touch on the control: pointer enter and down, a drag by (DX, DY) when given,
        /// S seconds, pointer up and exit; each to the scripts on the control that take pointer
        /// events.</summary>
        private void Hold(string name, string rest)
        {
            var control = Find<Behaviour>(name);
            // The remaining words must be numbers: "hold Stick 2 30 -10" gives n = {2, 30, -10}.
            // Any word that is not a number becomes NaN and rejects the command.
            var args = (rest ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] n = args.Select(a => { float f; return float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : float.NaN; }).ToArray();
            // One number means hold only. Two are rejected because a drag needs both DX and DY.
            // With three or more, numbers past the third are ignored.
            if (control == null || n.Length == 0 || n.Length == 2 || n.Any(float.IsNaN)) { _out.WriteLine(control == null ? "no active control named " + (name ?? "(none)") : "hold needs seconds, and a drag as two numbers"); return; }
            // One event object is shared by every phase, so OnPointerUp and OnPointerExit see the
            // drag delta and position set earlier.
            var data = new UnityEngine.EventSystems.PointerEventData(null) { pointerId = 1 };
            Pointer(control.gameObject, "OnPointerEnter", data);
            Pointer(control.gameObject, "OnPointerDown", data);
            if (n.Length > 2)
            {
                data.delta = new Vector2(n[1], n[2]);
                // The position is set to the drag offset itself, not to a screen point.
                data.position = data.delta;
                Pointer(control.gameObject, "OnDrag", data);
            }
            // The pointer stays down while the engine runs the given seconds, so scripts that time
            // a press see it held.
            Engine.StepSeconds(n[0]);
            Pointer(control.gameObject, "OnPointerUp", data);
            Pointer(control.gameObject, "OnPointerExit", data);
            Engine.Step();
        }

        private static void Pointer(GameObject target, string handler, UnityEngine.EventSystems.PointerEventData data)
        {
            foreach (var b in target.GetComponents<MonoBehaviour>())
            {
                // The method is found by name through reflection, public instance methods only. A
                // script with a matching OnPointerDown(PointerEventData) or
                // OnPointerDown(BaseEventData) is reached even if it does not implement the
                // interface.
                var m = b.GetType().GetMethod(handler, new[] { typeof(UnityEngine.EventSystems.PointerEventData) })
                    ?? b.GetType().GetMethod(handler, new[] { typeof(UnityEngine.EventSystems.BaseEventData) });
                // Scripts on a disabled component or an inactive object are skipped.
                if (m != null && b.isActiveAndEnabled) m.Invoke(b, new object[] { data });
            }
        }

        /// <summary>The active scene: each active object that shows something (a text, a
        /// control), under its active parents.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            // Time is printed with two decimals in invariant culture, for example "time: 12.50 s".
            sb.AppendLine("scene: " + SceneManager.GetActiveScene().name + "   time: " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " s");
            foreach (var root in Engine.Roots())
                if (root.activeInHierarchy) Print(sb, root.transform, 0);
            return sb.ToString();
        }

        private static bool Shows(Transform t)
        {
            // An object counts as visible output when it has a Text or any Selectable control.
            return t.GetComponent<Text>() != null || t.GetComponent<Selectable>() != null;
        }

        private static bool ShowsAny(Transform t)
        {
            if (Shows(t)) return true;
            // Only active children are searched, so text under an inactive child does not keep its
            // parent in the dump.
            foreach (Transform c in t) if (c.gameObject.activeSelf && ShowsAny(c)) return true;
            return false;
        }

        private static void Print(StringBuilder sb, Transform t, int depth)
        {
            // Roots are always printed. Deeper objects with no text or control anywhere below them
            // are pruned, along with their whole subtree.
            if (depth > 0 && !ShowsAny(t)) return;
            sb.Append(' ', depth * 2).Append(t.gameObject.name);
            var text = t.GetComponent<Text>();
            // Newlines are escaped so each object stays on one output line.
            if (text != null) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            var button = t.GetComponent<Button>();
            if (button != null) sb.Append(button.IsInteractable() ? " [button]" : " [button, off]");
            var toggle = t.GetComponent<UnityEngine.UI.Toggle>();
            if (toggle != null) sb.Append(toggle.isOn ? " [toggle: on]" : " [toggle: off]");
            var field = t.GetComponent<InputField>();
            if (field != null) sb.Append(" [input: \"").Append(field.text).Append("\"]");
            var slider = t.GetComponent<Slider>();
            // "0.##" drops trailing zeros: 0.5 prints as "0.5", 1 as "1", 0.333 as "0.33".
            if (slider != null) sb.Append(" [slider: ").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            var bar = t.GetComponent<Scrollbar>();
            if (bar != null) sb.Append(" [bar: ").Append(bar.size.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            sb.AppendLine();
            foreach (Transform c in t)
                if (c.gameObject.activeSelf) Print(sb, c, depth + 1);
        }

        private static string PathOf(Transform t)
        {
            // Builds the full path from the root with a leading slash, such as
            // "/Canvas/Panel/Play", for Find's path-suffix match.
            return t.parent == null ? "/" + t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
        }
    }
}
