// Stand-in for the Unity player, the host of the game: it loads the first scene, runs the engine's frame loop about
// 60 times a second, sends the application's pause and quit, and stands in for the touch screen and the back key (a
// tap on a button by its object's name, text typed into an input field, the Escape key). As on a device, an open popup
// whose base shows takes the touches of all below it (the popups before it, the scenes and the top bar; not the web view
// nor the foremost canvas). Screen() tells what is on screen: the open scene, its views and popups with their active
// texts, input fields and buttons, "(covered)" after a view under such a popup. The console
// program (Program.cs) and the tests drive the game through the same Host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using com.quaretra.project.app.view.popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityPlayer
{
	public sealed class Host
	{
		/// <summary>The frames a second that Step keeps to (0: as fast as it can).</summary>
		public int FramesPerSecond { get; set; } = 60;

		/// <summary>The time without a change on screen after which an action's effect counts as done (see Settle).</summary>
		public float QuietSeconds { get; set; } = 0.25f;

		/// <summary>In the background (Pause): no frames run until Resume.</summary>
		public bool Paused { get; private set; }

		/// <summary>The game has quit (Quit, or the game's own Application.Quit); no frames run any more.</summary>
		public bool HasQuit { get; private set; }

		readonly Stopwatch clock = Stopwatch.StartNew();
		TimeSpan nextFrame;
		bool ended;

		public Host() { Application.quitting += Quitting; }

		void Quitting()
		{
			HasQuit = true;
			Application.quitting -= Quitting;
		}

		/// <summary>Loads the scene (by default the first of the build, Scenes/BuildSettings.txt) and runs until the screen is quiet.</summary>
		public void Start(string scene = null)
		{
			if (scene == null) SceneManager.LoadScene(0, LoadSceneMode.Single);
			else SceneManager.LoadScene(scene, LoadSceneMode.Single);
			Settle();
		}

		/// <summary>Runs frames, each after the one before by 1/FramesPerSecond; none while paused or after quitting.</summary>
		public void Step(int frames = 1)
		{
			for (int i = 0; i < frames && !Paused && !HasQuit; i++)
			{
				if (FramesPerSecond > 0)
				{
					var wait = nextFrame - clock.Elapsed;
					if (wait > TimeSpan.Zero) Thread.Sleep(wait);
					var now = clock.Elapsed;
					nextFrame = (nextFrame > now ? nextFrame : now) + TimeSpan.FromSeconds(1.0 / FramesPerSecond);
				}
				FrameLoop.Step();
				if (HasQuit) End();
			}
		}

		/// <summary>Runs frames until done() holds (true) or the seconds have passed, the game is paused or has quit (false).</summary>
		public bool RunUntil(Func<bool> done, float seconds = 10f)
		{
			var end = clock.Elapsed + TimeSpan.FromSeconds(seconds);
			while (!done())
			{
				if (clock.Elapsed >= end || Paused || HasQuit) return false;
				Step();
			}
			return true;
		}

		/// <summary>Lets the seconds pass, running frames (none while the app is in the background).</summary>
		public void Wait(float seconds)
		{
			if (Paused) Thread.Sleep(TimeSpan.FromSeconds(seconds));
			else RunUntil(() => false, seconds);
		}

		/// <summary>Runs frames until the screen has stayed the same for QuietSeconds and two frames at least (at most the seconds given).</summary>
		public void Settle(float seconds = 5f)
		{
			if (HasQuit)
			{
				End();
				return;
			}
			var last = Screen();
			var since = clock.Elapsed;
			int same = 0;
			RunUntil(() =>
			{
				var now = Screen();
				if (now != last)
				{
					last = now;
					since = clock.Elapsed;
					same = 0;
				}
				return same++ >= 2 && (clock.Elapsed - since).TotalSeconds >= QuietSeconds;
			}, seconds);
		}

		/// <summary>
		/// Taps the button (or toggle, or other control taken by a tap) of that object name on screen, "name#2" the
		/// second of that name in Screen()'s order: pointer down, up and click, as a finger's tap sends them; then Settle.
		/// A button under a popup is not reached.
		/// </summary>
		public void Tap(string name)
		{
			Awake();
			var shown = Scan();
			var target = shown.taps.FirstOrDefault(t => t.Key == name).Value;
			if (!target) throw new InvalidOperationException("No button '" + name + "' on screen");
			if (shown.covered.Contains(target)) throw new InvalidOperationException("The button '" + name + "' is under a popup");
			var data = new PointerEventData(EventSystem.current) { position = target.transform.position, pressPosition = target.transform.position, clickCount = 1 };
			foreach (var h in Handlers<IPointerDownHandler>(target)) Send(() => h.OnPointerDown(data));
			foreach (var h in Handlers<IPointerUpHandler>(target)) Send(() => h.OnPointerUp(data));
			foreach (var h in Handlers<IPointerClickHandler>(target)) Send(() => h.OnPointerClick(data));
			Settle();
		}

		/// <summary>
		/// Types the text into the input field of that object name on screen (by default the first on screen): its
		/// text is replaced by the characters typed, each checked as the field checks them, and the edit ends; then Settle.
		/// </summary>
		public void Type(string text, string field = null)
		{
			Awake();
			var shown = Scan();
			var target = (field == null ? shown.fields.FirstOrDefault() : shown.fields.FirstOrDefault(f => f.Key == field)).Value;
			if (!target) throw new InvalidOperationException(field == null ? "No input field on screen" : "No input field '" + field + "' on screen");
			if (shown.covered.Contains(target)) throw new InvalidOperationException("The input field is under a popup");
			var input = target.GetComponent<InputField>();
			Send(() =>
			{
				input.text = "";
				input.Enter(text ?? "");
			});
			Settle();
		}

		void Awake()
		{
			if (Paused || HasQuit) throw new InvalidOperationException(HasQuit ? "The game has quit" : "The game is paused (resume first)");
		}

		/// <summary>The back key (Escape) down for one frame; then Settle.</summary>
		public void Back()
		{
			Awake();
			Input.PressKey(KeyCode.Escape);
			Settle();
		}

		/// <summary>The app goes to the background: OnApplicationPause(true), and no frames until Resume.</summary>
		public void Pause()
		{
			if (Paused || HasQuit) return;
			FrameLoop.ApplicationPause(true);
			Paused = true;
		}

		/// <summary>The app comes back: OnApplicationPause(false); then Settle.</summary>
		public void Resume()
		{
			if (!Paused) return;
			Paused = false;
			FrameLoop.ApplicationPause(false);
			Settle();
		}

		/// <summary>Quits the app (Application.Quit: OnApplicationQuit), and the player ends: every object is destroyed.</summary>
		public void Quit()
		{
			if (!HasQuit) Application.Quit();
			HasQuit = true;
			End();
		}

		void End()
		{
			if (ended) return;
			ended = true;
			Application.quitting -= Quitting;
			FrameLoop.Shutdown();
		}

		/// <summary>The first active component of that type (on an object of that name, if given).</summary>
		public T Find<T>(string name = null) where T : Component
		{
			return Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(c => name == null || c.name == name);
		}

		/// <summary>Whether the screen shows a button or input field of that name (as Tap and Type take it) or a text holding it.</summary>
		public bool Shows(string what)
		{
			var shown = Scan();
			return shown.taps.Any(t => t.Key == what) || shown.fields.Any(f => f.Key == what) || shown.texts.Any(t => t.Contains(what));
		}

		/// <summary>
		/// What is on screen: a line for the open scene, then each active root object and, indented under it, each
		/// view (an object whose script is a ...View, ...Popup or ...Root) with what it shows: texts in quotes, input
		/// fields as &lt;name "text"&gt;, buttons and toggles as [name "label"], "(covered)" after the head of a view under a
		/// popup (whose buttons take no tap). Inactive objects and those of scale zero are not shown, nor views that show nothing.
		/// </summary>
		public string Screen()
		{
			var shown = Scan();
			var sb = new StringBuilder();
			var scene = SceneManager.GetActiveScene().name;
			sb.Append("== scene ").Append(scene ?? "(none)").Append(Paused ? " (paused)" : HasQuit ? " (quit)" : "").Append(" ==\n");
			foreach (var v in shown.views) Render(v, 0, sb);
			return sb.ToString();
		}

		static void Render(Block v, int indent, StringBuilder sb)
		{
			if (v.Empty) return;
			var line = new StringBuilder(new string(' ', indent)).Append(v.head);
			if (v.items.Count > 0) line.Append(':');
			foreach (var item in v.items)
			{
				if (line.Length + 1 + item.Length > 118 && line.Length > indent + 4)
				{
					sb.Append(line).Append('\n');
					line.Clear().Append(' ', indent + 4);
				}
				else line.Append(' ');
				line.Append(item);
			}
			sb.Append(line).Append('\n');
			foreach (var c in v.views) Render(c, indent + 2, sb);
		}

		/// <summary>A view on screen: its heading, what it shows and the views within.</summary>
		sealed class Block
		{
			public string head;
			public readonly List<string> items = new List<string>();
			public readonly List<Block> views = new List<Block>();

			public bool Empty { get { return items.Count == 0 && views.All(v => v.Empty); } }
		}

		sealed class Shown
		{
			public readonly List<Block> views = new List<Block>();
			public readonly List<KeyValuePair<string, GameObject>> taps = new List<KeyValuePair<string, GameObject>>();
			public readonly List<KeyValuePair<string, GameObject>> fields = new List<KeyValuePair<string, GameObject>>();
			public readonly List<string> texts = new List<string>();
			public readonly HashSet<GameObject> covered = new HashSet<GameObject>();
			/// <summary>The popup root and the sibling index of its top popup whose base shows (-1: none).</summary>
			public Transform popups;
			public int top = -1;
			readonly Dictionary<string, int> names = new Dictionary<string, int>();

			/// <summary>The name a control is tapped or typed into by: its object's name, "#n" added for the n-th of that name.</summary>
			public string Key(GameObject go)
			{
				names.TryGetValue(go.name, out int n);
				names[go.name] = ++n;
				return n == 1 ? go.name : go.name + "#" + n;
			}
		}

		static IEnumerable<Transform> Roots()
		{
			return Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null).ToArray();
		}

		static Shown Scan()
		{
			var shown = new Shown { popups = PopupRoot.Instance ? PopupRoot.Instance.transform : null };
			for (int i = 0; shown.popups && i < shown.popups.childCount; i++) if (Blocks(shown.popups.GetChild(i))) shown.top = i;
			foreach (var root in Roots())
			{
				bool covered = shown.top >= 0 && root != shown.popups && !root.GetComponent<Webview.WebviewRoot>();
				var block = new Block { head = Head(root.gameObject) + (covered ? " (covered)" : "") };
				shown.views.Add(block);
				Walk(root.gameObject, block, false, covered, shown);
			}
			return shown;
		}

		/// <summary>An open popup whose base (the popup's popupBase field: the blank child of that name, or the popup itself) shows.</summary>
		static bool Blocks(Transform t)
		{
			var pop = t.GetComponent<Popup>();
			if (!pop || !pop.IsOpened) return false;
			for (var b = t.Find("popupBase") ?? t; b; b = b.parent) if (!Visible(b.gameObject)) return false;
			return true;
		}

		static void Walk(GameObject go, Block view, bool inLabel, bool covered, Shown shown)
		{
			if (!Visible(go)) return;
			bool under = go.transform.parent == shown.popups && go.transform.GetSiblingIndex() < shown.top && go.transform != PopupRoot.Instance.ForemostCanvasTrans;
			covered |= under;
			if (ViewClass(go) != null && go.transform.parent != null)
			{
				var inner = new Block { head = Head(go) + (under ? " (covered)" : "") };
				view.views.Add(inner);
				view = inner;
				inLabel = false;
			}
			var field = go.GetComponent<InputField>();
			if (field && field.isActiveAndEnabled)
			{
				var key = shown.Key(go);
				shown.fields.Add(new KeyValuePair<string, GameObject>(key, go));
				if (covered) shown.covered.Add(go);
				view.items.Add("<" + key + " " + Quote(field.text) + ">");
				shown.texts.Add(field.text);
				return;
			}
			if (Tappable(go))
			{
				var key = shown.Key(go);
				shown.taps.Add(new KeyValuePair<string, GameObject>(key, go));
				if (covered) shown.covered.Add(go);
				var labels = new List<string>();
				foreach (Transform child in go.transform) Labels(child.gameObject, labels);
				shown.texts.AddRange(labels);
				var sb = new StringBuilder("[").Append(key);
				foreach (var l in labels) sb.Append(' ').Append(Quote(l));
				var toggle = go.GetComponent<Toggle>();
				if (toggle) sb.Append(toggle.isOn ? " (on)" : " (off)");
				var selectable = go.GetComponent<Selectable>();
				if (selectable && !selectable.IsInteractable()) sb.Append(" (disabled)");
				view.items.Add(sb.Append(']').ToString());
				inLabel = true;
			}
			else if (!inLabel)
			{
				foreach (var t in Texts(go))
				{
					shown.texts.Add(t);
					view.items.Add(Quote(t));
				}
			}
			foreach (Transform child in go.transform) Walk(child.gameObject, view, inLabel, covered, shown);
		}

		/// <summary>The texts within a button, up to the controls and views inside it.</summary>
		static void Labels(GameObject go, List<string> labels)
		{
			if (!Visible(go) || ViewClass(go) != null || Tappable(go) || go.GetComponent<InputField>()) return;
			labels.AddRange(Texts(go));
			foreach (Transform child in go.transform) Labels(child.gameObject, labels);
		}

		static bool Visible(GameObject go)
		{
			var s = go.transform.localScale;
			return go && go.activeSelf && s.x != 0f && s.y != 0f;
		}

		static IEnumerable<string> Texts(GameObject go)
		{
			foreach (var t in go.GetComponents<Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) yield return t.text;
			foreach (var t in go.GetComponents<TextMesh>()) if (!string.IsNullOrEmpty(t.text)) yield return t.text;
		}

		/// <summary>The enabled components on the object that take the event, as the event system sends it.</summary>
		static IEnumerable<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			return go.GetComponents<T>().Where(h => h is Behaviour b && b.isActiveAndEnabled).ToArray();
		}

		static bool Tappable(GameObject go) { return Handlers<IPointerClickHandler>(go).Any() || Handlers<IPointerDownHandler>(go).Any(); }

		/// <summary>The class of the view the object carries: a script whose class, or a base class, is named ...View, ...Popup or ...Root.</summary>
		static string ViewClass(GameObject go)
		{
			foreach (var c in go.GetComponents<MonoBehaviour>())
			{
				for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					if (t.Name.EndsWith("View") || t.Name.EndsWith("Popup") || t.Name.EndsWith("Root")) return c.GetType().Name;
				}
			}
			return null;
		}

		static string Head(GameObject go)
		{
			var cls = ViewClass(go);
			return cls == null || cls == go.name ? go.name : go.name + " (" + cls + ")";
		}

		static string Quote(string text)
		{
			var t = text.Replace("\r", "").Replace("\n", " / ").Trim();
			if (t.Length > 80) t = t.Substring(0, 79) + "…";
			return "\"" + t + "\"";
		}

		/// <summary>What a tap or typing runs in the game: an exception is logged, as the event system does.</summary>
		static void Send(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}
}
