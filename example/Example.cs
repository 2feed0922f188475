// The start: does the Unity player's part. It builds scenes Title and Main and the prefabs in
// code, with blank sprites, starts Title, reads commands from standard input, one a line, and
// prints the stand-in's screen after each.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static hooks for the host and the tests: Begin must run before Do or Screen. The Main fields
/// below are filled only when BuildMain builds the Main scene.
/// </summary>
public static class Example
{
	public static TitleMgr Title;
	public static puzzle Game;
	public static Text Timer, Score;
	public static Slider TimerBar, Fever;
	public static Image FeverFill;

	public static void Main ()
	{
		Begin ();
		Console.WriteLine (Screen ());
		for (string line; (line = Console.ReadLine ()) != null;)
			Do (line);
	}

	public static void Begin ()
	{
		// Engine.Asset takes the star out of Live, so it never updates; it is stored under the
		// path that Resources.Load looks up.
		var star = Engine.Asset (new GameObject ("Star"));
		star.AddComponent<SpriteRenderer> ();
		star.AddComponent<Rigidbody2D> ();
		star.AddComponent<Effect_Star> ();
		Resources.Assets["Prefabs/Star"] = star;
		Engine.Scenes["Title"] = () => {
			Title = new GameObject ("Title").AddComponent<TitleMgr> ();
			Title.StartSE = Make<AudioSource> ("StartSE");
		};
		Engine.Scenes["Main"] = BuildMain;
		// Clearing held and destroying every live object, kept ones included, lets Begin run again
		// for each test and leaves Load's sweep nothing from an earlier run.
		Input.held = false;
		Engine.Live.ForEach (UnityEngine.Object.Destroy);
		Engine.Load ("Title");
	}

	static T Make<T> (string name) where T : Component, new() => new GameObject (name).AddComponent<T> ();

	static GameObject Prefab (string name)
	{
		var prefab = Engine.Asset (new GameObject (name));
		prefab.AddComponent<SpriteRenderer> ();
		// Physics2D.Raycast tests points against this radius, and Instantiate clones the collider,
		// so every copy keeps it.
		prefab.AddComponent<CircleCollider2D> ().radius = 0.34f;
		return prefab;
	}

	static void BuildMain ()
	{
		Timer = Make<Text> ("Timer");
		Score = Make<Text> ("Score");
		TimerBar = Make<Slider> ("TimerBar");
		TimerBar.maxValue = 60;
		Fever = Make<Slider> ("Fever");
		Fever.maxValue = 10;
		FeverFill = Make<Image> ("FeverFill");
		FeverFill.color = new Color (0, 1, 0);
		Game = Make<puzzle> ("Puzzle");
		Game.timer = Timer.gameObject;
		Game.timerbar = TimerBar.gameObject;
		Game.scoreObj = Score.gameObject;
		Game.fever = Fever.gameObject;
		Game.feverFill = FeverFill;
		Game.ClearSE = Make<AudioSource> ("ClearSE");
		Game.ChainSE = Make<AudioSource> ("ChainSE");
		Game.ball_Prefab = Prefab ("Ball");
		// Only balls get the Ball tag and a Rigidbody2D, so bombs are neither found by tag nor
		// moved by Engine.Step.
		Game.ball_Prefab.tag = "Ball";
		Game.ball_Prefab.AddComponent<Rigidbody2D> ();
		Game.bomb_Prefab = Prefab ("Bomb");
		Game.ball_sprite = Enumerable.Range (0, 5).Select (i => new Sprite ()).ToArray ();
	}

	static void Frames (int count)
	{
		for (int i = 0; i < count; i++)
			Engine.Step (1.0 / 60);
	}

	public static void Do (string line)
	{
		var word = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		// With three or more words, words 1 and 2 set the pointer before the command runs: "down
		// 10 0" puts it at (10, 0).
		if (word.Length > 2)
			Input.mousePosition = new Vector3 (float.Parse (word[1]), float.Parse (word[2]), 0);
		switch (word.FirstOrDefault ()) {
		case "push":
			// One frame follows the push, so any scene load it asks for takes place at that
			// frame's end.
			if (Engine.Scene == "Title") Title.OnPush (); else Game.PushResetButton ();
			Frames (1);
			break;
		// held is set before the frame and heldBefore is copied after it, so GetMouseButtonDown is
		// true only in this frame's Update.
		case "down": Input.held = true; Frames (1); break;
		case "move": Frames (1); break;
		case "up": Input.held = false; Frames (1); break;
		// "wait S" steps round(S × 60) frames: "wait 0.5" gives 30.
		case "wait": Frames ((int)Math.Round (double.Parse (word[1]) * 60)); break;
		case "look":
			foreach (var g in Engine.Live.Where (g => g.tag == "Ball" || g.name == "Bomb"))
				Console.WriteLine ($"{g.name} {g.transform.position.x:F2} {g.transform.position.y:F2} {g.GetComponent<SpriteRenderer> ().color.a}");
			break;
		default: Console.WriteLine ("commands: push, down X Y, move X Y, up, wait S, look"); break;
		}
		Console.WriteLine (Screen ());
	}

	static int Count (Func<GameObject, bool> which) => Engine.Live.Count (which);

	/// <summary>
	/// Outside Main only the scene name is shown, so the Main fields are read only after BuildMain
	/// has set them.
	/// </summary>
	public static string Screen () => Engine.Scene != "Main" ? Engine.Scene :
		$"Main timer={Timer.text} bar={TimerBar.value} score={Score.text} fever={Fever.value:F2}/{Fever.maxValue}"
		+ $" fill={FeverFill.color.r:F2},{FeverFill.color.g:F2},{FeverFill.color.b:F2} balls={Count (g => g.tag == "Ball")}"
		+ $" bombs={Count (g => g.name == "Bomb")} stars={Count (g => g.GetComponent<Effect_Star> () != null)}";
}
