/*
 * Each test starts from World.Reset, types commands as the host's player Alex in slot 0, runs
 * frames where an effect needs them, and then checks chat history, transforms and game fields.
 * Sizes change during Type itself unless a test sets TransitionSpeed. The settings file sets the
 * minimum to 0.25, and the clamps in these tests stop at 1.5.
 */
using System.Linq;
using Example;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// One test a job of JOBS.md, each through the chat, the frames and the game's methods.
/// </summary>
public class JobTests
{
	private static PlayerControllerB Local => World.Players[0];

	public JobTests()
	{
		World.Reset();
	}

	/// <summary>
	/// Unity's Vector3 == counts vectors within about 1e-5 of each other as equal, so both
	/// overloads allow for float error.
	/// </summary>
	private static void Near(float expected, float actual) => Assert.Equal(expected, actual, 0.001f);

	private static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual);

	[Fact]
	public void LoadBindsTheSettingsFileAndAppliesEveryPatch()
	{
		Assert.Contains("[Info   :UFO Size] UFO Size 1.0.1 loaded.", World.Log.ToString());
		Assert.Equal(8, Harmony.GetAllPatchedMethods().Count());
		Program.Type("/size Sam 0.1");
		// The value 0.1 is raised to 0.25, the MinSize written to the settings file, which shows
		// that the file was bound.
		Assert.Equal("Sam's size: 0.25x", Assert.Single(World.Chat));
	}

	[Fact]
	public void SizeAloneShowsUsageAndOtherTextGoesOut()
	{
		Program.Type("/size");
		Program.Type("hello");
		Program.Type("/sizes 2");
		// Only the exact word /size is a command; /sizes goes out as ordinary chat.
		Assert.Equal(new[] { "Your size: 1x. Usage: /size 0.5, /size reset", "Alex: hello", "Alex: /sizes 2" }, World.Chat);
	}

	[Fact]
	public void SizeChangesSmoothlyAtTransitionSpeed()
	{
		World.Set("Effects", "TransitionSpeed", 6f);
		Program.Type("/size 0.5");
		World.Frames(1);
		// One frame at speed 6 is expected to close 1 − e^−0.1 of the gap: 1 − 0.5 × 0.0952 ≈
		// 0.952. Sixty frames later the size sits exactly on 0.5.
		Near(1f - 0.5f * (1f - Mathf.Exp(-0.1f)), World.Size(0));
		World.Frames(60);
		Assert.Equal(0.5f, World.Size(0));
	}

	[Fact]
	public void HostResizesOthersAndEchoesClamped()
	{
		Program.Type("/size Sam 0.5");
		Program.Type("/size Alex 0.7");
		Program.Type("/size all 2");
		// Changing your own size echoes nothing, so the Alex line adds no entry, and a size of 2
		// for everyone clamps to 1.5.
		Assert.Equal(new[] { "Sam's size: 0.5x", "Everyone's size: 1.5x" }, World.Chat);
		Assert.All(World.Players, p => Assert.Equal(1.5f, p.transform.localScale.x));
	}

	[Fact]
	public void SizeScalesStepReachClipVisorAndArms()
	{
		Program.Type("/size 0.5");
		// At 0.5 the step offset halves to 0.15 and reach stays at 3; at 1.5 the step stays at 0.3
		// and reach grows to 4.5. So step only shrinks and reach only grows.
		Near(0.15f, Local.thisController.stepOffset);
		Near(0.15f, Local.gameplayCamera.nearClipPlane);
		Near(3f, Local.grabDistance);
		Near(0.5f, Local.localVisor.localScale.x);
		Near(0.5f, Local.localArmsTransform.localScale.x);
		Program.Type("/size 1.5");
		Near(0.3f, Local.thisController.stepOffset);
		Near(4.5f, Local.grabDistance);
		World.Set("Effects", "ScaleReach", false);
		Program.Type("/size 1.2");
		Near(3f, Local.grabDistance);
	}

	[Fact]
	public void TerminalHoldsTheLocalPlayerAtNormalSize()
	{
		Program.Type("/size 0.5");
		Program.Type("/size Sam 0.5");
		Local.inTerminalMenu = true;
		World.Players[2].inTerminalMenu = true;
		World.Frames(1);
		// Only the local player is held at 1x while in the terminal; Sam, also in the terminal,
		// keeps 0.5.
		Assert.Equal(new[] { 1f, 0.5f }, new[] { World.Size(0), World.Size(2) });
		Local.inTerminalMenu = false;
		World.Frames(1);
		Assert.Equal(0.5f, World.Size(0));
	}

	[Fact]
	public void HeldItemsFollowTheHolder()
	{
		GrabbableObject item = new GameObject().AddComponent<GrabbableObject>();
		item.itemProperties.positionOffset = new Vector3(0f, 0f, 1f);
		item.parentObject = World.Players[2].playerModelArmsMetarig;
		item.playerHeldBy = World.Players[2];
		Program.Type("/size Sam 0.5");
		World.Frames(1);
		// At Sam's 0.5 the item is half size and its offset of (0, 0, 1) becomes 0.5; once it is
		// parented under Sam's transform, its local scale returns to 1.
		Near(Vector3.one * 0.5f, item.transform.localScale);
		Near(item.parentObject.position + new Vector3(0f, 0f, 0.5f), item.transform.position);
		item.transform.parent = World.Players[2].transform;
		World.Frames(1);
		Near(Vector3.one, item.transform.localScale);
		item.transform.parent = null;
		World.Frames(1);
		Program.Type("/size Sam 1");
		World.Frames(1);
		Near(Vector3.one, item.transform.localScale);
		Object.Destroy(item.gameObject);
	}

	[Fact]
	public void ArmsOfTheLocalPlayerFollowItsSize()
	{
		Program.Type("/size 0.5");
		World.Frames(1);
		Near(Local.playerModelArmsMetarig.position + new Vector3(0f, 0f, -0.2225f), Local.localArmsTransform.position);
		Local.localArmsMatchCamera = true;
		World.Frames(1);
		Near(Local.cameraContainerTransform.position + new Vector3(0f, -0.25f, 0f), Local.localArmsTransform.position);
	}

	[Fact]
	public void SpectatingScalesOrbitAndPivot()
	{
		Program.Type("/size Sam 0.5");
		Local.isPlayerDead = true;
		Local.spectatedPlayerScript = World.Players[2];
		World.Frames(1);
		Transform pivot = Local.spectateCameraPivot;
		// With Sam at 0.5, the pivot sits 0.7 × 0.5 = 0.35 above his spine and the camera 2 × 0.5
		// = 1 from the pivot.
		Near(World.Players[2].lowerSpine.position + new Vector3(0f, 0.35f, 0f), pivot.position);
		Near(1f, (StartOfRound.Instance.spectateCamera.transform.position - pivot.position).magnitude);
	}

	[Fact]
	public void VoicePitchFollowsRelativeSizeWithinLimits()
	{
		Program.Type("/size 1.5");
		Program.Type("/size Sam 0.25");
		World.Frames(1);
		// Pitch is (listener size / speaker size)^0.25, kept between 0.85 and 1.25. Al gives
		// 1.5^0.25 ≈ 1.107, and Sam gives 6^0.25 ≈ 1.565, which is held to 1.25; the game's own
		// targets stay at 1.
		Assert.Equal(new[] { 1f, Mathf.Pow(1.5f, 0.25f), 1.25f, Mathf.Pow(1.5f, 0.25f) }, SoundManager.Instance.playerVoicePitches);
		Assert.All(SoundManager.Instance.playerVoicePitchTargets, t => Assert.Equal(1f, t));
		Local.isPlayerDead = true;
		Local.spectatedPlayerScript = World.Players[2];
		World.Frames(1);
		// While spectating Sam, the listener size becomes his 0.25: Alex gives (1/6)^0.25 ≈ 0.64
		// and Al gives 0.25^0.25 ≈ 0.71, both raised to 0.85.
		Assert.Equal(new[] { 0.85f, 0.85f, 1f, 0.85f }, SoundManager.Instance.playerVoicePitches);
		World.Set("Effects", "VoicePitch", false);
		World.Frames(1);
		Assert.Equal(new[] { 1f, 1f, 1f, 1f }, SoundManager.Instance.playerVoicePitches);
	}

	[Fact]
	public void DisconnectPutsTheSlotBackAtOnce()
	{
		World.Set("Effects", "TransitionSpeed", 6f);
		Program.Type("/size Sam 0.5");
		World.Frames(120);
		StartOfRound.Instance.OnPlayerDC(2, 2);
		// The slot returns to 1 during the disconnect call itself, with no frame run and despite
		// the transition speed.
		Assert.Equal(1f, World.Size(2));
	}
}
