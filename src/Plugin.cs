/*
 * BepInEx entry point. Awake binds the configuration into static fields that the rest of the code
 * reads, then applies all Harmony patches in the assembly. The binding comes first so the patched
 * methods never find these entries null. The Host section sets limits and permissions, and the
 * Effects section sets local presentation.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace UFOSize;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
	/// <summary>
	/// Also used as the Harmony instance id.
	/// </summary>
	public const string Guid = "UFO.Size";

	public const string Name = "UFO Size";

	public const string Version = "1.0.1";

	internal static ManualLogSource Log;

	internal static ConfigEntry<bool> AllowPlayers;

	internal static ConfigEntry<bool> OrbitOnly;

	internal static ConfigEntry<float> MinSize;

	internal static ConfigEntry<float> MaxSize;

	internal static ConfigEntry<float> TransitionSpeed;

	internal static ConfigEntry<bool> ScaleHeldItems;

	internal static ConfigEntry<bool> ScaleReach;

	internal static ConfigEntry<bool> VoicePitch;

	private void Awake()
	{
		Log = base.Logger;
		AllowPlayers = Config.Bind("Host", "AllowPlayers", defaultValue: true, "Allow non-host players to change their own size. Host setting.");
		OrbitOnly = Config.Bind("Host", "OrbitOnly", defaultValue: true, "Size can only be changed while the ship is in orbit. Host setting.");
		// MinSize and MaxSize bound the sizes players may request.
		MinSize = Config.Bind("Host", "MinSize", 0.3f, "Smallest allowed size (1 = normal). Host setting.");
		MaxSize = Config.Bind("Host", "MaxSize", 1.5f, "Largest allowed size (1 = normal). Host setting.");
		// A value of 0 or below makes SetTarget apply sizes immediately instead of easing toward
		// them.
		TransitionSpeed = Config.Bind("Effects", "TransitionSpeed", 6f, "How fast players grow/shrink (0 = instant).");
		ScaleHeldItems = Config.Bind("Effects", "ScaleHeldItems", defaultValue: true, "Held items scale with the player.");
		ScaleReach = Config.Bind("Effects", "ScaleReach", defaultValue: true, "Bigger players can reach further.");
		VoicePitch = Config.Bind("Effects", "VoicePitch", defaultValue: true, "Smaller players sound higher, bigger players lower.");
		// Picks up every class in this assembly that carries HarmonyPatch attributes.
		new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
		Log.LogInfo(Name + " " + Version + " loaded.");
	}
}
