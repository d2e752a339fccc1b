/*
 * Makes the host the only judge of size changes: a client's request goes to the host, which checks
 * it, clamps it to its limits, applies it and sends the resulting target to every client. Register
 * must run once a NetworkManager exists, before any message arrives, and it clears hostAnswered. A
 * joining client's Hello is answered with every slot's target at once. Each Sizes message also
 * carries the host's limits, which a client then uses in GetLimits.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace UFOSize;

/// <summary>
/// The host rules on every size change and shares the result; a client asks the host and applies
/// what it sends.
/// </summary>
internal static class SizeNetwork
{
	private const string HelloMessage = "UFOSize.Hello";

	private const string RequestMessage = "UFOSize.Request";

	private const string SizesMessage = "UFOSize.Sizes";

	private const string RefusedMessage = "UFOSize.Refused";

	/// <summary>
	/// Set by the first Sizes message and cleared only by Register, so it stays false while the
	/// host sends none.
	/// </summary>
	private static bool hostAnswered;

	/// <summary>
	/// Both stay 0 until a Sizes message arrives.
	/// </summary>
	private static float hostMinSize;

	private static float hostMaxSize;

	private static bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;

	internal static bool HostHasMod => IsHost || hostAnswered;

	private static CustomMessagingManager Messaging => NetworkManager.Singleton.CustomMessagingManager;

	internal static void Register()
	{
		hostAnswered = false;
		// Only the sender gets the reply, which covers every slot with instant set, so a joining
		// client jumps to the current sizes instead of moving toward them.
		Messaging.RegisterNamedMessageHandler(HelloMessage, (sender, reader) => SendSizes(new[] { sender }, instant: true, StartOfRound.Instance.allPlayerScripts));
		Messaging.RegisterNamedMessageHandler(RequestMessage, OnRequest);
		Messaging.RegisterNamedMessageHandler(SizesMessage, OnSizes);
		Messaging.RegisterNamedMessageHandler(RefusedMessage, (sender, reader) =>
		{
			reader.ReadValueSafe(out string text);
			SizeCommand.Print(text);
		});
	}

	internal static void SendHello()
	{
		using FastBufferWriter writer = new FastBufferWriter(0, Allocator.Temp);
		Messaging.SendNamedMessage(HelloMessage, NetworkManager.ServerClientId, writer);
	}

	internal static void GetLimits(out float min, out float max)
	{
		min = IsHost ? Plugin.MinSize.Value : hostMinSize;
		max = IsHost ? Plugin.MaxSize.Value : hostMaxSize;
	}

	internal static void RequestSize(int playerId, float size)
	{
		if (IsHost)
		{
			// The host's own requests reach Rule with the server's id as sender, so they skip both
			// client-only checks but still face the orbit check.
			Rule(NetworkManager.ServerClientId, playerId, size);
			return;
		}
		using FastBufferWriter writer = new FastBufferWriter(8, Allocator.Temp);
		writer.WriteValueSafe(playerId);
		writer.WriteValueSafe(size);
		Messaging.SendNamedMessage(RequestMessage, NetworkManager.ServerClientId, writer);
	}

	private static void OnRequest(ulong sender, FastBufferReader reader)
	{
		reader.ReadValueSafe(out int playerId);
		reader.ReadValueSafe(out float size);
		Rule(sender, playerId, size);
	}

	private static void Rule(ulong sender, int playerId, float size)
	{
		PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
		// An id outside the slots is dropped, and no reply is sent.
		if (playerId < 0 || playerId >= players.Length)
		{
			return;
		}
		PlayerControllerB player = players[playerId];
		bool fromClient = sender != NetworkManager.ServerClientId;
		string refusal = null;
		if (fromClient && !Plugin.AllowPlayers.Value)
		{
			refusal = "The host doesn't allow players to change their size.";
		}
		else if (fromClient && player.actualClientId != sender)
		{
			refusal = "You can only change your own size.";
		}
		else if (Plugin.OrbitOnly.Value && !StartOfRound.Instance.inShipPhase)
		{
			refusal = "You can only change size while in orbit.";
		}
		if (refusal == null)
		{
			GetLimits(out var min, out var max);
			// With limits of 0.25 and 1.5, a request for 9 becomes 1.5 and one for 0.1 becomes
			// 0.25; the target is set with instant false.
			SizeController.Get(player).SetTarget(Mathf.Clamp(size, min, max), instant: false);
			SendSizes(NetworkManager.Singleton.ConnectedClientsIds, instant: false, player);
		}
		else if (fromClient)
		{
			using FastBufferWriter writer = new FastBufferWriter(64, Allocator.Temp);
			writer.WriteValueSafe(refusal);
			Messaging.SendNamedMessage(RefusedMessage, sender, writer);
		}
		else
		{
			SizeCommand.Print(refusal);
		}
	}

	// Each size sent is the target, so a client lands where the host is heading.
	private static void SendSizes(IEnumerable<ulong> clients, bool instant, params PlayerControllerB[] players)
	{
		using FastBufferWriter writer = new FastBufferWriter(64, Allocator.Temp);
		// The layout is min, max, instant, count, then an id and a target for each player, and
		// OnSizes reads it in the same order; four players take 4 + 4 + 1 + 4 + 4 × 8 = 45 bytes
		// of the 64 reserved.
		writer.WriteValueSafe(Plugin.MinSize.Value);
		writer.WriteValueSafe(Plugin.MaxSize.Value);
		writer.WriteValueSafe(instant);
		writer.WriteValueSafe(players.Length);
		foreach (PlayerControllerB player in players)
		{
			writer.WriteValueSafe((int)player.playerClientId);
			writer.WriteValueSafe(SizeController.Get(player).Target);
		}
		foreach (ulong client in clients)
		{
			Messaging.SendNamedMessage(SizesMessage, client, writer);
		}
	}

	private static void OnSizes(ulong sender, FastBufferReader reader)
	{
		reader.ReadValueSafe(out hostMinSize);
		reader.ReadValueSafe(out hostMaxSize);
		reader.ReadValueSafe(out bool instant);
		reader.ReadValueSafe(out int count);
		// Any Sizes message counts as the host answering, and the limits read above replace the
		// ones from the previous message.
		hostAnswered = true;
		for (int i = 0; i < count; i++)
		{
			reader.ReadValueSafe(out int playerId);
			reader.ReadValueSafe(out float size);
			// Targets are applied as sent, without clamping, because the host clamped them before
			// sending.
			SizeController.Get(StartOfRound.Instance.allPlayerScripts[playerId]).SetTarget(size, instant);
		}
	}
}
