/*
 * Harmony hooks that connect the game's own methods to the sizing code. Chat submission is routed
 * to the /size command. Connecting registers the network messages, and clients also announce
 * themselves. A disconnect resets that player's size. The LateUpdate postfixes re-place the local
 * arms, the spectator camera and held items for the current size. The local player's Update drives
 * the held-item sweep. A voice prefix and postfix pair scales pitch targets only for the duration
 * of the game's filter call.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace UFOSize;

[HarmonyPatch]
internal static class Patches
{
	[HarmonyPatch(typeof(HUDManager), "SubmitChat_performed")]
	[HarmonyPrefix]
	private static void SubmitChatPrefix(HUDManager __instance, InputAction.CallbackContext context)
	{
		PlayerControllerB player = (GameNetworkManager.Instance != null) ? GameNetworkManager.Instance.localPlayerController : null;
		// The field is cleared only when TryHandle accepts the text. Because this is a prefix, the
		// original handler then finds an empty field.
		if (context.performed && player != null && player.isTypingChat && __instance.chatTextField != null && SizeCommand.TryHandle(__instance.chatTextField.text))
		{
			__instance.chatTextField.text = "";
		}
	}

	[HarmonyPatch(typeof(PlayerControllerB), "ConnectClientToPlayerObject")]
	[HarmonyPostfix]
	private static void ConnectClientPostfix()
	{
		SizeNetwork.Register();
		// Only clients send the hello message; the server does not announce itself.
		if (NetworkManager.Singleton != null && !NetworkManager.Singleton.IsServer)
		{
			SizeNetwork.SendHello();
		}
	}

	[HarmonyPatch(typeof(StartOfRound), "OnPlayerDC")]
	[HarmonyPostfix]
	private static void PlayerDisconnectPostfix(StartOfRound __instance, int playerObjectNumber)
	{
		// Guards the index, since it comes from the game and is used to index allPlayerScripts
		// directly.
		if (playerObjectNumber >= 0 && playerObjectNumber < __instance.allPlayerScripts.Length)
		{
			SizeController controller = __instance.allPlayerScripts[playerObjectNumber].GetComponent<SizeController>();
			if (controller != null)
			{
				// Snaps the slot back to 1 instantly, so the next player who occupies it does not
				// inherit the size.
				controller.SetTarget(1f, instant: true);
			}
		}
	}

	[HarmonyPatch(typeof(PlayerControllerB), "LateUpdate")]
	[HarmonyPostfix]
	private static void PlayerLateUpdatePostfix(PlayerControllerB __instance)
	{
		if (GameNetworkManager.Instance == null || __instance != GameNetworkManager.Instance.localPlayerController)
		{
			return;
		}
		float size = SizeController.SizeOf(__instance);
		// Skipped at normal size and during special animations, so the game's own arm placement
		// stands. The offsets below scale with size, so at 0.5 each one is halved.
		if (Mathf.Abs(size - 1f) >= 0.001f && !__instance.inSpecialInteractAnimation && __instance.localArmsTransform != null)
		{
			if (__instance.localArmsMatchCamera)
			{
				__instance.localArmsTransform.position = __instance.cameraContainerTransform.position + __instance.gameplayCamera.transform.up * (-0.5f * size);
			}
			else
			{
				__instance.localArmsTransform.position = __instance.playerModelArmsMetarig.position + __instance.playerModelArmsMetarig.forward * (-0.445f * size);
			}
		}
	}

	/// <summary>
	/// Layer mask used by the spectator camera's collision raycast.
	/// </summary>
	private const int WalkableSurfacesNoPlayersMask = 1342179585;

	[HarmonyPatch(typeof(PlayerControllerB), "RaycastSpectateCameraAroundPivot")]
	[HarmonyPostfix]
	private static void SpectateCameraPostfix(PlayerControllerB __instance)
	{
		PlayerControllerB target = __instance.spectatedPlayerScript;
		if (__instance.isInGameOverAnimation <= 0f && target != null && !target.isPlayerDead)
		{
			float size = SizeController.SizeOf(target);
			Camera spectateCamera = (StartOfRound.Instance != null) ? StartOfRound.Instance.spectateCamera : null;
			if (Mathf.Abs(size - 1f) >= 0.01f && spectateCamera != null)
			{
				Transform pivot = __instance.spectateCameraPivot;
				Vector3 offset = spectateCamera.transform.position - pivot.position;
				// Falls back to behind the pivot when the camera sits on the pivot and the offset
				// has no usable direction.
				Vector3 direction = offset.sqrMagnitude > 0.0001f ? offset.normalized : -pivot.forward;
				// The orbit distance scales with the spectated player's size, so a camera 2 units
				// away becomes 1 unit away at size 0.5.
				float distance = offset.magnitude * size;
				pivot.position = target.lowerSpine.position + Vector3.up * (0.7f * size);
				// The ray reaches slightly past the intended distance, so a wall just behind the
				// camera is still found.
				if (Physics.Raycast(pivot.position, direction, out RaycastHit hit, distance + 0.1f * size, WalkableSurfacesNoPlayersMask, QueryTriggerInteraction.Ignore))
				{
					// Pulls the camera in front of the hit point. A hit at 1.0 with size 0.5 gives
					// 1.0 - 0.125 = 0.875, with a floor of 0.05.
					distance = Mathf.Max(0.05f, hit.distance - 0.25f * Mathf.Min(size, 1f));
				}
				spectateCamera.transform.position = pivot.position + direction * distance;
				spectateCamera.transform.LookAt(pivot);
			}
		}
	}

	[HarmonyPatch(typeof(GrabbableObject), "LateUpdate")]
	[HarmonyPostfix]
	private static void ItemLateUpdatePostfix(GrabbableObject __instance)
	{
		HeldItems.UpdateItem(__instance);
	}

	[HarmonyPatch(typeof(PlayerControllerB), "Update")]
	[HarmonyPostfix]
	private static void PlayerUpdatePostfix(PlayerControllerB __instance)
	{
		if (GameNetworkManager.Instance != null && __instance == GameNetworkManager.Instance.localPlayerController)
		{
			// Update runs on every player object, so the sweep is limited to the local one to run
			// once per frame.
			HeldItems.Tick();
		}
	}

	[HarmonyPatch(typeof(SoundManager), "SetPlayerVoiceFilters")]
	[HarmonyPrefix]
	private static void VoiceFiltersPrefix(SoundManager __instance, out float[] __state)
	{
		// __state carries the original values to the postfix; null means nothing was changed.
		__state = null;
		StartOfRound sor = StartOfRound.Instance;
		float[] targets = __instance.playerVoicePitchTargets;
		if (!Plugin.VoicePitch.Value || sor == null || targets == null)
		{
			return;
		}
		PlayerControllerB localPlayer = (GameNetworkManager.Instance != null) ? GameNetworkManager.Instance.localPlayerController : null;
		if (localPlayer == null)
		{
			return;
		}
		if (localPlayer.isPlayerDead && localPlayer.spectatedPlayerScript != null)
		{
			// A dead player hears others relative to the player being spectated.
			localPlayer = localPlayer.spectatedPlayerScript;
		}
		float localSize = SizeController.SizeOf(localPlayer);
		int n = Mathf.Min(targets.Length, sor.allPlayerScripts.Length);
		for (int i = 0; i < n; i++)
		{
			// The floor of 0.01 keeps the division below from using a zero size.
			float playerSize = Mathf.Max(SizeController.SizeOf(sor.allPlayerScripts[i]), 0.01f);
			// Fourth root of the size ratio, clamped. With a listener at 1 and a speaker at 0.5:
			// 2^0.25 ≈ 1.19, so the speaker sounds higher. A speaker at 0.3 gives ≈ 1.35, which is
			// clamped to 1.25.
			float factor = Mathf.Clamp(Mathf.Pow(localSize / playerSize, 0.25f), 0.85f, 1.25f);
			if (Mathf.Abs(factor - 1f) >= 0.001f)
			{
				if (__state == null)
				{
					__state = new float[n];
				}
				__state[i] = targets[i];
				targets[i] *= factor;
			}
		}
	}

	[HarmonyPatch(typeof(SoundManager), "SetPlayerVoiceFilters")]
	[HarmonyPostfix]
	private static void VoiceFiltersPostfix(SoundManager __instance, float[] __state)
	{
		if (__state == null)
		{
			return;
		}
		for (int i = 0; i < __state.Length; i++)
		{
			// A zero entry marks a slot the prefix left unchanged.
			if (__state[i] != 0f)
			{
				__instance.playerVoicePitchTargets[i] = __state[i];
			}
		}
	}
}
