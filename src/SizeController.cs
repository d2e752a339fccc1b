/*
 * A per-player component that holds a target and a current size. Each frame it eases Current
 * toward the goal and applies it to the player's transform scale and step offset. For the local
 * player it also applies the size to the arms, visor, camera near clip and grab distance. Base
 * values are captured on the first Apply, so later scaling multiplies the originals instead of
 * compounding. The local player is held at size 1 while in the terminal.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace UFOSize;

internal class SizeController : MonoBehaviour
{
	private const float Epsilon = 0.002f;

	internal PlayerControllerB Player;

	internal float Target = 1f;

	internal float Current = 1f;

	private bool captured;

	private bool wasInTerminal;

	private float baseStepOffset;

	private bool capturedLocal;

	private float baseNearClip;

	private float baseGrabDistance;

	private bool scaleVisor;

	private Vector3 baseVisorScale;

	private bool scaleArms;

	private Vector3 baseArmsScale;

	private bool IsLocal =>
		GameNetworkManager.Instance != null && Player == GameNetworkManager.Instance.localPlayerController;

	/// <summary>
	/// Get adds the component on demand, while SizeOf never creates one and reports 1 when it is
	/// absent.
	/// </summary>
	internal static SizeController Get(PlayerControllerB player)
	{
		SizeController controller = player.GetComponent<SizeController>();
		if (controller == null)
		{
			controller = player.gameObject.AddComponent<SizeController>();
			controller.Player = player;
		}
		return controller;
	}

	internal static float SizeOf(PlayerControllerB player)
	{
		if (player == null)
		{
			return 1f;
		}
		SizeController controller = player.GetComponent<SizeController>();
		return controller != null ? controller.Current : 1f;
	}

	/// <summary>
	/// Only the local player's terminal use counts.
	/// </summary>
	private bool InTerminal
	{
		get
		{
			if (Player.inTerminalMenu)
			{
				return IsLocal;
			}
			return false;
		}
	}

	private float Goal
	{
		get
		{
			if (!InTerminal)
			{
				return Target;
			}
			return 1f;
		}
	}

	internal void SetTarget(float size, bool instant)
	{
		Target = size;
		if (instant || Plugin.TransitionSpeed.Value <= 0f)
		{
			Apply(Goal);
		}
	}

	private void Update()
	{
		bool terminal = InTerminal;
		// Entering or leaving the terminal snaps the size at once instead of easing.
		if (terminal != wasInTerminal)
		{
			wasInTerminal = terminal;
			Apply(Goal);
			return;
		}
		float goal = Goal;
		if (Mathf.Abs(Current - goal) > Epsilon)
		{
			// Frame-rate independent exponential easing. At speed 6 and 60 fps, progress is 1 -
			// e^-0.1 ≈ 0.095 per frame.
			float progress = 1f - Mathf.Exp(-Plugin.TransitionSpeed.Value * Time.deltaTime);
			float next = Mathf.Lerp(Current, goal, progress);
			// Snaps to the goal once within Epsilon, so the easing finishes instead of approaching
			// forever.
			Apply(Mathf.Abs(next - goal) <= Epsilon ? goal : next);
		}
		else if (captured && base.transform.localScale != Vector3.one * Current)
		{
			Apply(Current);
		}
	}

	private void Capture()
	{
		if (!captured)
		{
			captured = true;
			baseStepOffset = Player.thisController != null ? Player.thisController.stepOffset : 0f;
		}
	}

	private void CaptureLocal()
	{
		if (!capturedLocal)
		{
			capturedLocal = true;
			baseNearClip = Player.gameplayCamera != null ? Player.gameplayCamera.nearClipPlane : 0.01f;
			baseGrabDistance = Player.grabDistance;
			// The visor and arms are scaled separately only when they are not children of the
			// player, which already scales its children.
			scaleVisor = Player.localVisor != null && !Player.localVisor.IsChildOf(base.transform);
			if (scaleVisor)
			{
				baseVisorScale = Player.localVisor.localScale;
			}
			scaleArms = Player.localArmsTransform != null && !Player.localArmsTransform.IsChildOf(base.transform);
			if (scaleArms)
			{
				baseArmsScale = Player.localArmsTransform.localScale;
			}
		}
	}

	private void Apply(float size)
	{
		Capture();
		Current = size;
		base.transform.localScale = Vector3.one * size;
		if (Player.thisController != null)
		{
			// The step offset shrinks with size but stays between half and all of the base value.
			// Size 0.3 gives 0.5 times the base, and size 1.5 gives 1 times the base.
			Player.thisController.stepOffset = baseStepOffset * Mathf.Clamp(size, 0.5f, 1f);
		}
		if (!IsLocal)
		{
			return;
		}
		CaptureLocal();
		if (scaleArms)
		{
			Player.localArmsTransform.localScale = baseArmsScale * size;
		}
		if (Player.gameplayCamera != null)
		{
			Player.gameplayCamera.nearClipPlane = baseNearClip * size;
		}
		// Reach grows only above size 1 and never shrinks below the base distance.
		Player.grabDistance = Plugin.ScaleReach.Value ? baseGrabDistance * Mathf.Max(1f, size) : baseGrabDistance;
		if (scaleVisor)
		{
			Player.localVisor.localScale = baseVisorScale * size;
		}
	}
}
