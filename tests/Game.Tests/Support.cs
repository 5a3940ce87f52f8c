using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the player on the main menu, with PlayerPrefs in memory and a fixed random seed, and
/// drives it with the player's own commands.
/// </summary>
public abstract class PlayerTest
{
	protected readonly StringWriter output = new StringWriter();
	protected readonly Player player;

	protected PlayerTest()
	{
		PlayerPrefs.UseFile(null);
		AndroidInAppPurchaseManager.acceptPayments = false;
		player = new Player(output);
		player.Start();
		Random.seed = 7;
	}

	/// <summary>Runs each command; none may fail, throw or name something that is not there.</summary>
	protected void Do(params string[] lines)
	{
		foreach (string line in lines)
		{
			player.Execute(line);
			string said = output.ToString();
			Assert.DoesNotContain("exception:", said);
			Assert.DoesNotContain("unknown:", said);
			Assert.DoesNotContain("not on screen:", said);
		}
	}

	protected static string TextOf(string name)
	{
		return GameObject.Find(name).GetComponent<Text>().text;
	}

	protected static bool OnScreen(string name)
	{
		return GameObject.Find(name) != null;
	}

	/// <summary>From the main menu with the first vehicle through the level choice into Level1.</summary>
	protected void ToLevel(string levelButton)
	{
		Do("click Start", "click Accept", "click " + levelButton);
	}

	/// <summary>Into a level without the welcome bonus; the run starts after a dawdle on the intro window.</summary>
	protected void Drive(string levelButton = "Level_1", string introWait = null)
	{
		PlayerPrefs.SetInt("oneTimeBonus", 1);
		ToLevel(levelButton);
		if (introWait != null) Do("wait " + introWait);
		Do("click Accept", "wait 0.1");
	}
}
