/*
 * Parses /size chat commands and turns them into size requests. TryHandle only checks that the
 * text is the command, and Execute does the rest. Execute reads the last token as the size and any
 * earlier tokens as a player name. A lone size targets the local player. Name matching tries an
 * exact match, then a prefix, then a substring. Replies go to the chat window when possible and
 * otherwise to the log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;

namespace UFOSize;

internal static class SizeCommand
{
	private const string Command = "/size";

	private static readonly MethodInfo AddChatMessage = AccessTools.Method(typeof(HUDManager), "AddChatMessage");

	internal static bool TryHandle(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		string trimmed = text.Trim();
		if (!trimmed.StartsWith(Command, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		// Rejects words that merely start with the command, such as "/sizes", by requiring
		// whitespace after it.
		if (trimmed.Length > Command.Length && !char.IsWhiteSpace(trimmed[Command.Length]))
		{
			return false;
		}
		// "/size Bob Smith 0.5" becomes ["Bob", "Smith", "0.5"].
		Execute(trimmed.Substring(Command.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries));
		return true;
	}

	private static void Execute(string[] args)
	{
		PlayerControllerB localPlayer = (GameNetworkManager.Instance != null) ? GameNetworkManager.Instance.localPlayerController : null;
		if (localPlayer == null)
		{
			return;
		}
		bool isHost = NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
		if (!isHost && !SizeNetwork.HostHasMod)
		{
			Print("The host doesn't have UFO Size installed.");
			return;
		}
		if (args.Length == 0)
		{
			Print("Your size: " + Format(SizeController.SizeOf(localPlayer)) + ". Usage: /size 0.5, /size reset");
			return;
		}
		// The size is taken from the last token, so player names that contain spaces still work.
		if (!TryParseSize(args[args.Length - 1], out var size))
		{
			Print("Invalid size. Example: /size 0.5");
			return;
		}
		if (args.Length == 1)
		{
			SizeNetwork.RequestSize((int)localPlayer.playerClientId, size);
			return;
		}
		if (!isHost)
		{
			Print("Only the host can change other players' size.");
			return;
		}
		if (Plugin.OrbitOnly.Value && !StartOfRound.Instance.inShipPhase)
		{
			Print("You can only change size while in orbit.");
			return;
		}
		// Rebuilds the name from every token except the size.
		string name = string.Join(" ", args, 0, args.Length - 1);
		List<PlayerControllerB> targets = FindPlayers(name);
		if (targets.Count == 0)
		{
			Print("No player named \"" + name + "\".");
			return;
		}
		// An ambiguous name is refused unless it is "all".
		if (targets.Count > 1 && !IsAll(name))
		{
			Print("Multiple players match: " + string.Join(", ", targets.ConvertAll(p => p.playerUsername)));
			return;
		}
		foreach (PlayerControllerB player in targets)
		{
			SizeNetwork.RequestSize((int)player.playerClientId, size);
		}
		// A confirmation is printed only when someone else is targeted. It shows the size clamped
		// to the limits from SizeNetwork.
		if (targets.Count > 1 || targets[0] != localPlayer)
		{
			SizeNetwork.GetLimits(out var minSize, out var maxSize);
			Print(((targets.Count > 1) ? "Everyone's" : (targets[0].playerUsername + "'s")) + " size: " + Format(UnityEngine.Mathf.Clamp(size, minSize, maxSize)));
		}
	}

	private static bool IsAll(string name)
	{
		return name.Equals("all", StringComparison.OrdinalIgnoreCase);
	}

	private static List<PlayerControllerB> FindPlayers(string name)
	{
		List<PlayerControllerB> list = new List<PlayerControllerB>();
		foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
		{
			// Dead players are included along with controlled ones.
			if (player.isPlayerControlled || player.isPlayerDead)
			{
				list.Add(player);
			}
		}
		if (IsAll(name))
		{
			return list;
		}
		List<PlayerControllerB> results = list.FindAll(p => string.Equals(p.playerUsername, name, StringComparison.OrdinalIgnoreCase));
		if (results.Count == 0)
		{
			results = list.FindAll(p => p.playerUsername != null && p.playerUsername.StartsWith(name, StringComparison.OrdinalIgnoreCase));
		}
		if (results.Count == 0)
		{
			results = list.FindAll(p => p.playerUsername != null && p.playerUsername.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
		}
		return results;
	}

	private static bool TryParseSize(string text, out float size)
	{
		// Starts at 1, so "reset" and "normal" return 1.
		size = 1f;
		string value = text.Trim().ToLowerInvariant();
		if (value == "reset" || value == "normal")
		{
			return true;
		}
		bool percent = value.EndsWith("%");
		// "50%" becomes 50, then 0.5 below. "2x" becomes 2, and "0,5" becomes 0.5.
		value = value.TrimEnd('%', 'x').Replace(',', '.');
		if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size) || float.IsNaN(size) || float.IsInfinity(size) || size <= 0f)
		{
			return false;
		}
		if (percent)
		{
			size /= 100f;
		}
		return true;
	}

	internal static string Format(float size)
	{
		// Up to two decimals, so 0.333 prints as "0.33x".
		return size.ToString("0.##", CultureInfo.InvariantCulture) + "x";
	}

	internal static void Print(string text)
	{
		HUDManager hud = HUDManager.Instance;
		if (hud == null || AddChatMessage == null)
		{
			Plugin.Log.LogInfo(text);
		}
		else
		{
			// The arguments are positional and must match the parameter order of the game's
			// AddChatMessage.
			AddChatMessage.Invoke(hud, new object[] { text, "", -1, false });
		}
	}
}
