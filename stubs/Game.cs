// Stands in for the game's own classes: the fields that the plug-in reads and the methods that its
// patches name, under the same parameter names, with plain bodies.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff
{
	public class PlayerControllerB : MonoBehaviour
	{
		public ulong playerClientId;

		public ulong actualClientId;

		public string playerUsername;

		public bool isPlayerControlled;

		public bool isPlayerDead;

		public bool isTypingChat;

		public bool inTerminalMenu;

		public bool inSpecialInteractAnimation;

		public bool localArmsMatchCamera;

		public float isInGameOverAnimation;

		public float grabDistance = 3f;

		public CharacterController thisController;

		public Camera gameplayCamera;

		public Transform cameraContainerTransform;

		public Transform localArmsTransform;

		public Transform playerModelArmsMetarig;

		public Transform localVisor;

		public Transform lowerSpine;

		public Transform spectateCameraPivot;

		public PlayerControllerB spectatedPlayerScript;

		/// <summary>
		/// Empty in this stub, whereas the game's method sets up the local player's object; here
		/// calling it changes nothing.
		/// </summary>
		public void ConnectClientToPlayerObject()
		{
		}

		private void Update()
		{
		}

		private void LateUpdate()
		{
			if (isPlayerDead && spectatedPlayerScript != null)
			{
				RaycastSpectateCameraAroundPivot();
			}
		}

		private void RaycastSpectateCameraAroundPivot()
		{
			spectateCameraPivot.position = spectatedPlayerScript.lowerSpine.position + Vector3.up * 0.7f;
			StartOfRound.Instance.spectateCamera.transform.position = spectateCameraPivot.position - spectateCameraPivot.forward * 2f;
		}
	}
}

public class GameNetworkManager : MonoBehaviour
{
	public static GameNetworkManager Instance;

	public PlayerControllerB localPlayerController;

	private void Awake()
	{
		Instance = this;
	}
}

public class StartOfRound : MonoBehaviour
{
	public static StartOfRound Instance;

	public PlayerControllerB[] allPlayerScripts;

	public bool inShipPhase;

	public Camera spectateCamera;

	private void Awake()
	{
		Instance = this;
	}

	public void OnPlayerDC(int playerObjectNumber, ulong clientId)
	{
		allPlayerScripts[playerObjectNumber].isPlayerControlled = false;
	}
}

public class HUDManager : MonoBehaviour
{
	public static HUDManager Instance;

	public TMP_InputField chatTextField;

	public List<string> ChatMessageHistory = new List<string>();

	private void Awake()
	{
		Instance = this;
	}

	public void SubmitChat_performed(InputAction.CallbackContext context)
	{
		PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
		if (context.performed && chatTextField.text != "")
		{
			AddChatMessage(chatTextField.text, player.playerUsername, (int)player.playerClientId, false);
		}
		chatTextField.text = "";
		player.isTypingChat = false;
	}

	private void AddChatMessage(string chatMessage, string nameOfUserWhoTyped, int playerWhoSent, bool dontRepeat)
	{
		string line = (nameOfUserWhoTyped == "") ? chatMessage : (nameOfUserWhoTyped + ": " + chatMessage);
		ChatMessageHistory.Add(line);
		Console.WriteLine(line);
	}
}

public class Item
{
	public Vector3 positionOffset;
}

public class GrabbableObject : MonoBehaviour
{
	public Item itemProperties = new Item();

	public PlayerControllerB playerHeldBy;

	public Transform parentObject;

	public Vector3 originalScale = Vector3.one;

	private void LateUpdate()
	{
	}
}

public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance;

	public float[] playerVoicePitchTargets;

	// Where the pitches that SetPlayerVoiceFilters applied can be read back.
	public float[] playerVoicePitches;

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		SetPlayerVoiceFilters();
	}

	public void SetPlayerVoiceFilters()
	{
		playerVoicePitches = (float[])playerVoicePitchTargets.Clone();
	}
}
