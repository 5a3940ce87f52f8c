// A console stand-in for Unity's player (`dotnet run --project stubs/Player [-- --prefs FILE]`): it
// loads the scenes built by Scenes, runs the frames and turns commands typed on standard input into
// taps, held controls, keys and tilt. Nothing is drawn; `show` prints the texts on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Player
{
	/// <summary>What a held control does when it is pressed, dragged and let go.</summary>
	class Control
	{
		public Action<GameObject> Down, Up, Drag;
		public Control(Action<GameObject> down, Action<GameObject> up, Action<GameObject> drag = null) { Down = down; Up = up; Drag = drag; }
	}

	static GameManager GM { get { return GameManager.ins; } }

	/// <summary>Per scene: the controls that are held (press/release/drag) rather than tapped.</summary>
	static readonly Dictionary<string, Dictionary<string, Control>> controls = new Dictionary<string, Dictionary<string, Control>> {
		["Level1"] = new Dictionary<string, Control> {
			["Gas"] = new Control(g => GM.startAccel(), g => GM.stopAccel()),
			["Brake"] = new Control(g => GM.startBrake(), g => GM.stopBrake()),
			// steerLeft sets bSteerLeft, and GameManager.Update repeats it while held.
			["SteerLeft"] = new Control(g => GM.steerLeft(), g => GM.stopSteer()),
			["SteerRight"] = new Control(g => GM.steerRight(), g => GM.stopSteer()),
			["LookLeft"] = new Control(g => GM.lookLeft(true), g => GM.lookLeft(false)),
			["LookRight"] = new Control(g => GM.lookRight(true), g => GM.lookRight(false)),
			["Horn"] = new Control(g => g.GetComponent<Horn>().startHorn(), g => g.GetComponent<Horn>().stopHorn()),
			["Wheel"] = new Control(g => GM.OnSteeringWheelStartSteer(), g => GM.OnSteeringWheelEnd(), g => GM.OnSteeringWheelSteer()),
		},
	};

	/// <summary>The commands and their arguments.</summary>
	static readonly Dictionary<string, string> usages = new Dictionary<string, string> {
		["click"] = "click NAME", ["press"] = "press NAME", ["release"] = "release NAME", ["drag"] = "drag NAME X Y",
		["key"] = "key NAME", ["tilt"] = "tilt X", ["toggle"] = "toggle NAME on|off", ["slide"] = "slide NAME VALUE",
		["wait"] = "wait SECONDS", ["show"] = "show", ["background"] = "background", ["foreground"] = "foreground", ["quit"] = "quit",
	};

	readonly TextWriter output;
	readonly HashSet<string> held = new HashSet<string>();
	int loads;
	bool quit;

	public Player(TextWriter output)
	{
		this.output = output;
	}

	/// <summary>Resets the engine, registers the scenes, loads MainMenu and runs its first frame.</summary>
	public void Start()
	{
		Engine.Reset();
		Scenes.Register();
		quit = false;
		held.Clear();
		loads = Scenes.Loads;
		Application.LoadLevel("MainMenu");
		Step(null);
	}

	/// <summary>Runs one command; false once the player has quit.</summary>
	public bool Execute(string line)
	{
		if (quit) return false;
		string[] w = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		try
		{
			Run(w[0].ToLowerInvariant(), w);
		}
		catch (Exception e)
		{
			output.WriteLine("exception: " + e.GetType().Name + ": " + e.Message);
		}
		if (Engine.quit && !quit)
		{
			output.WriteLine("application quit");
			quit = true;
		}
		return !quit;
	}

	void Run(string cmd, string[] w)
	{
		string name = w.Length > 1 ? w[1] : null;
		string usage;
		if (!usages.TryGetValue(cmd, out usage))
		{
			output.WriteLine("unknown: " + w[0]);
			return;
		}
		if (w.Length != usage.Split(' ').Length)
		{
			output.WriteLine("usage: " + usage);
			return;
		}
		switch (cmd)
		{
			case "quit":
				quit = true;
				return;
			case "show":
				Show();
				return;
			case "wait":
				float s;
				if (!Number(w[1], out s)) return;
				int before = Scenes.Loads;
				Engine.Run(s);
				if (Scenes.Loads != before) Step(null, true);
				return;
			case "background":
			case "foreground":
				Engine.SendApplicationPause(cmd == "background");
				Step(null);
				return;
			case "tilt":
				float x;
				if (!Number(w[1], out x)) return;
				Vector3 a = Input.acceleration;
				Input.acceleration = new Vector3(x, a.y, a.z);
				Step(null);
				return;
			case "key":
				KeyCode key;
				if (!Enum.TryParse(name, true, out key) || !Enum.IsDefined(typeof(KeyCode), key) || char.IsDigit(name[0]))
				{
					output.WriteLine("unknown: " + name);
					return;
				}
				Input.SetKey(key, true);
				Step(() => Input.SetKey(key, false));
				return;
			case "click":
				Click(name);
				return;
			case "toggle":
				Toggle(name, w[2]);
				return;
			case "slide":
				Slide(name, w[2]);
				return;
			default:
				Hold(cmd, name, w);
				return;
		}
	}

	bool Number(string s, out float f)
	{
		if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return true;
		output.WriteLine("not a number: " + s);
		return false;
	}

	/// <summary>
	/// Runs one frame (afterFirst then runs, e.g. to let go of a key). If a scene was loaded, its
	/// Starts run in one more frame, as nothing can be tapped before the scene is up.
	/// </summary>
	void Step(Action afterFirst, bool loaded = false)
	{
		if (!loaded)
		{
			Engine.Frame();
			if (afterFirst != null) afterFirst();
		}
		if (Scenes.Loads != loads)
		{
			loads = Scenes.Loads;
			held.Clear();
			Engine.Frame();
			output.WriteLine("scene: " + Scenes.Current);
		}
	}

	/// <summary>The Button on an object active on screen, or on its child named "Button" (a row).</summary>
	static Button FindButton(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) return null;
		Button b = go.GetComponent<Button>();
		if (b == null)
		{
			Transform c = go.transform.FindChild("Button");
			if (c != null && c.gameObject.activeSelf) b = c.GetComponent<Button>();
		}
		return b != null && b.enabled ? b : null;
	}

	void Click(string name)
	{
		Button b = FindButton(name);
		if (b == null)
		{
			output.WriteLine("unknown: " + name);
			return;
		}
		b.onClick.Invoke();
		Step(null);
	}

	void Hold(string cmd, string name, string[] w)
	{
		Dictionary<string, Control> table;
		Control c;
		if (Scenes.Current == null || !controls.TryGetValue(Scenes.Current, out table) || !table.TryGetValue(name, out c))
		{
			output.WriteLine("unknown: " + name);
			return;
		}
		GameObject go = GameObject.Find(name);
		if (go == null)
		{
			output.WriteLine("not on screen: " + name);
			return;
		}
		if (cmd == "press")
		{
			if (!held.Add(name))
			{
				output.WriteLine("already held: " + name);
				return;
			}
			// The finger lands on the control.
			Input.mousePosition = go.transform.position;
			c.Down(go);
		}
		else if (!held.Contains(name))
		{
			output.WriteLine("not held: " + name);
			return;
		}
		else if (cmd == "release")
		{
			held.Remove(name);
			c.Up(go);
		}
		else
		{
			float x, y;
			if (c.Drag == null)
			{
				output.WriteLine("cannot drag: " + name);
				return;
			}
			if (!Number(w[2], out x) || !Number(w[3], out y)) return;
			Input.mousePosition = new Vector3(x, y, 0);
			c.Drag(go);
		}
		Step(null);
	}

	void Toggle(string name, string state)
	{
		GameObject go = GameObject.Find(name);
		Toggle t = go == null ? null : go.GetComponent<Toggle>();
		if (t == null)
		{
			output.WriteLine("unknown: " + name);
			return;
		}
		if (state != "on" && state != "off")
		{
			output.WriteLine("usage: toggle NAME on|off");
			return;
		}
		bool on = state == "on";
		// Sibling toggles form one group: turning one on turns the others off.
		Transform parent = go.transform.parent;
		if (on && parent != null)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Toggle other = parent.GetChild(i).GetComponent<Toggle>();
				if (other != null && other != t) other.isOn = false;
			}
		}
		t.isOn = on;
		Step(null);
	}

	void Slide(string name, string value)
	{
		GameObject go = GameObject.Find(name);
		Slider s = go == null ? null : go.GetComponent<Slider>();
		float v;
		if (s == null)
		{
			output.WriteLine("unknown: " + name);
			return;
		}
		if (!Number(value, out v)) return;
		s.value = v;
		Step(null);
	}

	/// <summary>Prints each enabled, non-empty text on screen as "Name: text", one per line.</summary>
	void Show()
	{
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			if (t.enabled && !string.IsNullOrEmpty(t.text))
				output.WriteLine(t.gameObject.name + ": " + t.text.Replace("\n", " | "));
		}
	}
}

/// <summary>Started by `dotnet run --project stubs/Player [-- --prefs FILE]`; reads commands from stdin.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
		string prefs = "player.prefs";
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--prefs") prefs = args[i + 1];
		PlayerPrefs.UseFile(prefs);
		var player = new Player(Console.Out);
		player.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!player.Execute(line)) break;
	}
}
