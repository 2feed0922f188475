/*
 * xUnit tests that drive the game through Example.Do, with the same one-line commands the console
 * host reads, and check the screen fields, the live objects and the printed sound lines. xUnit
 * makes a new instance for each test, so the constructor sends console output to a fresh
 * StringWriter and calls Example.Begin, which leaves every test at Title with no leftover objects.
 * Sounds counts the "sound NAME" lines in that output. Row moves already dropped balls into a
 * known row of one colour, and Drag presses and moves across it at the same 0.5 spacing, so chains
 * don't depend on random drops. Play pushes Start and waits six seconds for the countdown.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one class, so the tests run one after another.
public class GameTests
{
	readonly StringWriter output = new StringWriter ();

	public GameTests ()
	{
		System.Console.SetOut (output);
		Example.Begin ();
	}

	static void Do (params string[] lines)
	{
		foreach (var line in lines)
			Example.Do (line);
	}

	static GameObject[] Balls () => GameObject.FindGameObjectsWithTag ("Ball");

	// Puts count balls of colour 1 in a row at y 0 from x on, 0.5 apart, away from the drop area.
	static GameObject[] Row (float x, int count)
	{
		var row = Balls ().Take (count).ToArray ();
		for (int i = 0; i < count; i++) {
			row[i].name = "Ball1";
			// Balls sit at x, x + 0.5, x + 1 and so on; with a collider radius of 0.34, each
			// pointer position hits only its own ball.
			row[i].transform.position = new Vector3 (x + i * 0.5f, 0, 0);
		}
		return row;
	}

	static void Drag (float x, int count, bool release = true)
	{
		Do ($"down {x} 0");
		// Drag (10, 3) sends "down 10 0", "move 10.5 0", "move 11 0" and, unless release is false,
		// "up".
		for (int i = 1; i < count; i++)
			Do ($"move {x + i * 0.5f} 0");
		if (release)
			Do ("up");
	}

	// Starts Main and waits for the end of the countdown.
	static void Play () => Do ("push", "wait 6");

	int Sounds (string name) => Regex.Matches (output.ToString (), $"sound {name}\n").Count;

	[Fact]
	public void StartButtonPlaysStartSEAndLoadsMain ()
	{
		Do ("push");
		Assert.Equal (1, Sounds ("StartSE"));
		Assert.Equal ("Main", Engine.Scene);
		// The sound's object outlives the title, so the sound is not cut off.
		Assert.Contains (Example.Title.StartSE.gameObject, Engine.Live);
	}

	[Fact]
	public void CountdownFillsTheBarWhileEightyBallsDrop ()
	{
		Do ("push", "wait 0.5");
		for (int count = 5; count > 0; count--) {
			Assert.Equal (count.ToString (), Example.Timer.text);
			// After half a second the bar is 12 and count is 5; each later second adds 12, up to
			// the slider's maximum of 60.
			Assert.Equal (12 * (6 - count), Example.TimerBar.value);
			Do ("wait 1");
		}
		Assert.Equal ("Start!", Example.Timer.text);
		Assert.Equal (80, Balls ().Length);
		foreach (var ball in Balls ()) {
			Assert.Matches ("^Ball[0-4]$", ball.name);
			Assert.Same (Example.Game.ball_sprite[ball.name[4] - '0'], ball.GetComponent<SpriteRenderer> ().sprite);
			Assert.Equal (6, ball.transform.position.y);
			Assert.InRange (ball.transform.position.x, -3.4f, 0.8f);
		}
	}

	[Fact]
	public void DragDuringTheCountdownDoesNothing ()
	{
		Do ("push", "wait 1");
		Row (10, 3);
		Drag (10, 3);
		Assert.Equal (0, Sounds ("ChainSE"));
	}

	[Fact]
	public void FinishEndsTheHeldChainThenDragsAndBombsDoNothing ()
	{
		Play ();
		Do ("wait 0.1");
		Assert.Equal ("60", Example.Timer.text);
		Row (10, 6);
		Drag (10, 6, release: false);
		Do ("wait 60");
		Assert.Equal ("Finish", Example.Timer.text);
		Assert.Equal ("2100", Example.Score.text);
		Row (20, 3);
		Drag (20, 3);
		Do ("down 12.5 0", "up");
		Assert.Equal ("2100", Example.Score.text);
		Assert.Single (Engine.Live, g => g.name == "Bomb");
	}

	[Fact]
	public void ShortChainIsUndoneAndThreeOrMoreClear ()
	{
		Play ();
		var pair = Row (10, 2);
		Drag (10, 2);
		// A chain of only two is undone, so both balls keep their plain name and full alpha.
		Assert.All (pair, b => Assert.Equal (("Ball1", 1f), (b.name, b.GetComponent<SpriteRenderer> ().color.a)));
		Row (10, 3);
		Do ("down 10 0", "move 10.5 0");
		// While a ball is held in a chain it carries a leading underscore and alpha 0.5.
		Assert.Equal (0.5f, Balls ().First (b => b.name == "_Ball1").GetComponent<SpriteRenderer> ().color.a);
		Do ("move 11 0", "up", "wait 1");
		Assert.Equal ("450", Example.Score.text);
		// Five chain sounds: two from the undone pair and three from this triple. One clear sound
		// is played for each of the three cleared balls.
		Assert.Equal ((5, 3), (Sounds ("ChainSE"), Sounds ("ClearSE")));
		Assert.InRange (Example.Fever.value, 2.5f, 2.7f);
		// A second after the clear, the count is back to 80.
		Assert.Equal (80, Balls ().Length);
	}

	[Fact]
	public void ChainSkipsAnotherColourAndABallTooFar ()
	{
		Play ();
		var row = Row (10, 3);
		row[1].name = "Ball2";
		Drag (10, 3, release: false);
		// The middle ball of another colour is skipped, and the third ball, 1.0 from the first, is
		// too far to join.
		Assert.Equal (new[] { "_Ball1", "Ball2", "Ball1" }, row.Select (b => b.name));
	}

	[Fact]
	public void EachClearedBallBurstsIntoEightStarsThatVanish ()
	{
		Play ();
		Row (10, 3);
		Drag (10, 3);
		var stars = Engine.Live.Where (g => g.GetComponent<Effect_Star> () != null).ToArray ();
		Assert.Equal (24, stars.Length);
		// Three cleared balls times eight stars gives 24, each starting at speed 10 to three
		// decimals.
		Assert.All (stars, s => Assert.Equal (10, s.GetComponent<Rigidbody2D> ().velocity.magnitude, 3));
		Do ("wait 0.1");
		Assert.True (stars[0].transform.localScale.x < 1 && stars[0].GetComponent<Rigidbody2D> ().velocity.magnitude < 10);
		Do ("wait 0.4");
		Assert.DoesNotContain (Engine.Live, g => g.GetComponent<Effect_Star> () != null);
	}

	[Fact]
	public void SixClearedLeaveABombThatClearsBallsNearIt ()
	{
		Play ();
		Row (10, 6);
		Drag (10, 6);
		var bomb = Assert.Single (Engine.Live, g => g.name == "Bomb");
		// The bomb takes the place of the sixth ball: 10 + 5 × 0.5 = 12.5.
		Assert.Equal (12.5f, bomb.transform.position.x);
		// Six balls within 1.6 of the bomb, one beyond.
		var near = Balls ().Take (7).ToArray ();
		for (int i = 0; i < 7; i++)
			near[i].transform.position = new Vector3 (11 + i * 0.5f, i < 6 ? 0.5f : -1.7f, 0);
		Do ("down 12.5 0", "up", "wait 0.1");
		Assert.Equal ("4200", Example.Score.text);
		Assert.DoesNotContain (Engine.Live, g => g.name == "Bomb");
		Assert.Equal (new[] { false, false, false, false, false, false, true }, near.Select (b => Engine.Live.Contains (b)));
	}

	[Fact]
	public void FeverAddsTimeTriplesScoresAndDrainsBackToGreen ()
	{
		Play ();
		for (int i = 0; i < 4; i++) {
			Row (10, 3);
			Drag (10, 3);
		}
		Do ("wait 1");
		Assert.Equal ("64", Example.Timer.text);
		Assert.NotEqual (0, Example.FeverFill.color.r);
		float meter = Example.Fever.value;
		Assert.InRange (meter, 7.5f, 8.5f);
		Row (10, 3);
		Drag (10, 3);
		Do ("wait 0.05");
		// During fever a cleared triple scores three times its usual 450.
		Assert.Equal ((4 * 450 + 3 * 450).ToString (), Example.Score.text);
		Assert.True (Example.Fever.value < meter);
		Do ("wait 5");
		Assert.Equal (0, Example.Fever.value);
		Assert.Equal (new Color (0, 1, 0), Example.FeverFill.color);
	}

	[Fact]
	public void ResetLoadsMainAfresh ()
	{
		Play ();
		Row (10, 3);
		Drag (10, 3);
		Do ("push", "wait 0.1");
		Assert.Equal ("Main", Engine.Scene);
		Assert.Equal (("0", "5"), (Example.Score.text, Example.Timer.text));
		// Shortly after the reload the new drop has only just begun, so fewer than three balls are
		// present.
		Assert.True (Balls ().Length < 3);
	}
}
