/*
 * Holds the single world that every test shares, which is why parallel test runs are turned off.
 * The static constructor writes a settings file with MinSize 0.25, sends console output to Log,
 * builds and hosts through the example, and runs one frame. Reset then puts the settings, the
 * slots and the sizes back before each test.
 */
using System.Collections.Generic;
using System.IO;
using Example;
using GameNetcodeStuff;
using UFOSize;
using Unity.Netcode;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// One world for the whole run, built by the example as the game builds it, with the plug-in
/// loaded once; this process is its host.
/// </summary>
internal static class World
{
	internal static readonly StringWriter Log = new StringWriter();

	internal static readonly NetworkManager Network;

	internal static readonly PlayerControllerB[] Players;

	private static readonly Plugin plugin;

	static World()
	{
		Directory.CreateDirectory("BepInEx/config");
		File.WriteAllText("BepInEx/config/UFO.Size.cfg", "[Host]\n# smaller than the default\nMinSize = 0.25\n");
		// Redirected before Build so the plug-in's load line lands in Log.
		System.Console.SetOut(Log);
		Network = Program.Build();
		Network.Port = 0;
		Network.StartHost();
		Program.Frame();
		Players = StartOfRound.Instance.allPlayerScripts;
		plugin = UnityEngine.Object.FindObjectsOfType<Plugin>()[0];
	}

	internal static List<string> Chat => HUDManager.Instance.ChatMessageHistory;

	internal static float Size(int slot) => Players[slot].transform.localScale.x;

	/// <summary>
	/// Binding again returns the entry the plug-in already holds, so setting its Value changes the
	/// live setting; T must match the plug-in's binding or the cast fails.
	/// </summary>
	internal static void Set<T>(string section, string key, T value) => plugin.Config.Bind(section, key, value, "").Value = value;

	internal static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Program.Frame();
		}
	}

	// Sizes change at once until a test sets TransitionSpeed.
	internal static void Reset()
	{
		Set("Host", "AllowPlayers", true);
		Set("Host", "OrbitOnly", true);
		Set("Effects", "TransitionSpeed", 0f);
		Set("Effects", "ScaleHeldItems", true);
		Set("Effects", "ScaleReach", true);
		Set("Effects", "VoicePitch", true);
		StartOfRound.Instance.inShipPhase = true;
		foreach (PlayerControllerB player in Players)
		{
			player.isPlayerControlled = true;
			player.isPlayerDead = false;
			player.inTerminalMenu = false;
			player.localArmsMatchCamera = false;
			player.spectatedPlayerScript = null;
		}
		// Typed as the host, this returns every slot to 1x, and the chat it leaves is then
		// cleared.
		Program.Type("/size all reset");
		Frames(1);
		Chat.Clear();
	}
}
