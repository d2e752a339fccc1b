/*
 * Builds a world of four player slots, then hosts, or joins with --client, on the port after
 * --port, or 7777 without it. It then runs frames every 16 ms until two seconds after standard
 * input ends. A background thread only queues input lines, and the frame loop alone takes them,
 * one per frame, typing each into the chat as the local player. Build must run before the host or
 * client starts, since it attaches the connection callbacks that hand each client its slot.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using GameNetcodeStuff;
using TMPro;
using UFOSize;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Example;

/// <summary>
/// Plays the game's part, and no more: builds the world, loads the plug-in as the loader does, hosts
/// or joins, runs the frames and types each line of standard input into the chat.
/// </summary>
public static class Program
{
	/// <summary>
	/// The slot index doubles as the player's client id, and four names make four slots, which the
	/// four-entry arrays in Main and Build assume.
	/// </summary>
	public static readonly string[] Names = new string[4] { "Alex", "Al", "Sam", "Jo" };

	public static void Main(string[] args)
	{
		// IndexOf gives -1 when --port is absent; if --port is the last argument, args[port + 1]
		// is out of range and throws.
		int port = Array.IndexOf(args, "--port");
		NetworkManager network = Build();
		network.Port = (port >= 0) ? int.Parse(args[port + 1]) : 7777;
		if (Array.IndexOf(args, "--client") >= 0)
		{
			network.StartClient();
		}
		else
		{
			network.StartHost();
		}
		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		new Thread(() =>
		{
			string line;
			do
			{
				// Console.ReadLine gives null at the end of input, and that null is queued too: it
				// is how the loop learns that input has ended.
				lines.Enqueue(line = Console.ReadLine());
			}
			while (line != null);
		}) { IsBackground = true }.Start();
		PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
		// shown holds the size last printed and last holds the previous frame's size; a size is
		// printed only when it equals last and differs from shown, so a change from 1 through 0.8
		// to 0.5 prints 0.5x once, on the first frame that repeats it.
		float[] shown = new float[4] { 1f, 1f, 1f, 1f };
		float[] last = new float[4] { 1f, 1f, 1f, 1f };
		// After the end of input, two more seconds of frames let requests come back and sizes settle.
		int framesLeft = -1;
		for (int frame = 0; framesLeft != 0; frame++)
		{
			Frame();
			// Half a second passes before the first line is typed, as a player joining can't type at
			// once.
			if (framesLeft < 0 && frame > 30 && lines.TryDequeue(out string text))
			{
				if (text == null)
				{
					framesLeft = 120;
				}
				else
				{
					Type(text);
				}
			}
			// framesLeft stays at -1 until input ends, then counts down from 120 to 0, which ends
			// the loop.
			framesLeft -= (framesLeft > 0) ? 1 : 0;
			for (int i = 0; i < players.Length; i++)
			{
				float size = players[i].transform.localScale.x;
				if (size == last[i] && size != shown[i])
				{
					shown[i] = size;
					// The format "0.##" drops trailing zeros, so 0.5 prints as 0.5x and 1 as 1x.
					Console.WriteLine(players[i].playerUsername + " is " + size.ToString("0.##", CultureInfo.InvariantCulture) + "x");
				}
				last[i] = size;
			}
			Thread.Sleep(16);
		}
	}

	public static NetworkManager Build()
	{
		NetworkManager network = new GameObject().AddComponent<NetworkManager>();
		new GameObject().AddComponent<GameNetworkManager>();
		HUDManager hud = new GameObject().AddComponent<HUDManager>();
		hud.chatTextField = hud.gameObject.AddComponent<TMP_InputField>();
		new GameObject().AddComponent<SoundManager>().playerVoicePitchTargets = new float[4] { 1f, 1f, 1f, 1f };
		StartOfRound round = new GameObject().AddComponent<StartOfRound>();
		round.inShipPhase = true;
		round.spectateCamera = new GameObject().AddComponent<Camera>();
		round.allPlayerScripts = new PlayerControllerB[Names.Length];
		for (int i = 0; i < Names.Length; i++)
		{
			PlayerControllerB player = new GameObject().AddComponent<PlayerControllerB>();
			player.playerUsername = Names[i];
			player.playerClientId = (ulong)i;
			player.thisController = player.gameObject.AddComponent<CharacterController>();
			// The camera, and the arms and visor on it, sit outside the player's transform.
			player.cameraContainerTransform = Part(null);
			player.gameplayCamera = Part(player.cameraContainerTransform).gameObject.AddComponent<Camera>();
			player.localArmsTransform = Part(player.gameplayCamera.transform);
			player.localVisor = Part(player.gameplayCamera.transform);
			player.playerModelArmsMetarig = Part(player.transform);
			player.lowerSpine = Part(player.transform);
			player.spectateCameraPivot = Part(null);
			round.allPlayerScripts[i] = player;
		}
		// Client ids index allPlayerScripts directly, so they must stay below four; only this
		// process's own id gets localPlayerController, which Type depends on.
		network.OnClientConnectedCallback += (ulong id) =>
		{
			round.allPlayerScripts[id].isPlayerControlled = true;
			round.allPlayerScripts[id].actualClientId = id;
			if (id == network.LocalClientId)
			{
				GameNetworkManager.Instance.localPlayerController = round.allPlayerScripts[id];
				round.allPlayerScripts[id].ConnectClientToPlayerObject();
			}
		};
		network.OnClientDisconnectCallback += (ulong id) => round.OnPlayerDC((int)id, id);
		new GameObject().AddComponent<Plugin>();
		return network;
	}

	private static Transform Part(Transform parent)
	{
		Transform part = new GameObject().transform;
		part.parent = parent;
		return part;
	}

	/// <summary>
	/// Every object gets Update before any gets LateUpdate; the null test skips objects that
	/// already compare equal to null, as destroyed Unity objects do.
	/// </summary>
	public static void Frame()
	{
		foreach (string message in new string[2] { "Update", "LateUpdate" })
		{
			foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				if (gameObject != null)
				{
					gameObject.SendMessage(message);
				}
			}
		}
	}

	public static void Type(string text)
	{
		GameNetworkManager.Instance.localPlayerController.isTypingChat = true;
		HUDManager.Instance.chatTextField.text = text;
		HUDManager.Instance.SubmitChat_performed(new InputAction.CallbackContext { performed = true });
	}
}
