/*
 * Checks command parsing, name matching and the host's refusals by typing as Alex and reading the
 * chat lines the commands leave. One test covers held items. Every test starts from World.Reset.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The rules that the jobs rest on: parsing, name matching, the host's rules and held items.
/// </summary>
public class RuleTests
{
	public RuleTests()
	{
		World.Reset();
	}

	[Theory]
	[InlineData("0.5", "Sam's size: 0.5x")]
	[InlineData("50%", "Sam's size: 0.5x")]
	[InlineData("1.2x", "Sam's size: 1.2x")]
	[InlineData("0,333", "Sam's size: 0.33x")]
	[InlineData("Normal", "Sam's size: 1x")]
	[InlineData("0", "Invalid size. Example: /size 0.5")]
	[InlineData("abc", "Invalid size. Example: /size 0.5")]
	[InlineData("NaN", "Invalid size. Example: /size 0.5")]
	public void SizesParse(string size, string echo)
	{
		Program.Type("/size Sam " + size);
		Assert.Equal(echo, Assert.Single(World.Chat));
	}

	[Theory]
	[InlineData("al", "Al's size: 0.5x")]
	[InlineData("Sa", "Sam's size: 0.5x")]
	[InlineData("o", "Jo's size: 0.5x")]
	[InlineData("a", "Multiple players match: Alex, Al")]
	[InlineData("Zed", "No player named \"Zed\".")]
	public void NamesMatchExactThenPrefixThenSubstring(string name, string echo)
	{
		Program.Type("/size " + name + " 0.5");
		Assert.Equal(echo, Assert.Single(World.Chat));
	}

	[Fact]
	public void EmptySlotsAreSkippedAndTheDeadStayTargetable()
	{
		// Sam, uncontrolled and alive, counts as an empty slot, while Jo, uncontrolled but dead,
		// can still be targeted.
		World.Players[2].isPlayerControlled = false;
		World.Players[3].isPlayerControlled = false;
		World.Players[3].isPlayerDead = true;
		Program.Type("/size Sam 0.5");
		Program.Type("/size Jo 0.5");
		Assert.Equal(new[] { "No player named \"Sam\".", "Jo's size: 0.5x" }, World.Chat);
	}

	[Fact]
	public void OutsideOrbitNobodyChangesSizeUnlessOrbitOnlyIsOff()
	{
		StartOfRound.Instance.inShipPhase = false;
		Program.Type("/size Sam 0.5");
		Program.Type("/size 0.5");
		Assert.Equal(new[] { "You can only change size while in orbit.", "You can only change size while in orbit." }, World.Chat);
		World.Set("Host", "OrbitOnly", false);
		Program.Type("/size 0.5");
		Assert.Equal(0.5f, World.Size(0));
	}

	[Fact]
	public void HeldItemsReturnWhenScalingIsOffAndDestroyedOnesAreDropped()
	{
		GrabbableObject item = new GameObject().AddComponent<GrabbableObject>();
		item.originalScale = Vector3.one * 2f;
		item.parentObject = World.Players[0].playerModelArmsMetarig;
		item.playerHeldBy = World.Players[0];
		Program.Type("/size 0.5");
		World.Frames(1);
		// An original scale of 2 times a size of 0.5 gives 1; with scaling off, the item returns
		// to 2.
		Assert.Equal(1f, item.transform.localScale.x);
		World.Set("Effects", "ScaleHeldItems", false);
		World.Frames(1);
		Assert.Equal(2f, item.transform.localScale.x);
		World.Set("Effects", "ScaleHeldItems", true);
		World.Frames(1);
		Object.Destroy(item.gameObject);
		Program.Type("/size 1");
		World.Frames(1);
		// The destroyed item is left alone, so its scale stays at 1 instead of following the
		// return to 1x, which would give 2.
		Assert.Equal(1f, item.transform.localScale.x);
	}
}
