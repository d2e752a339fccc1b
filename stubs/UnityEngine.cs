// Stands in for the Unity engine, with its Input System and TextMeshPro: objects, components and
// transforms as plain C# objects, with no renderer, no colliders and no player loop of its own
// (whoever plays the game's part runs the frames through SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static readonly List<Object> live = new List<Object>();

		private bool destroyed;

		public Object()
		{
			live.Add(this);
		}

		public static void Destroy(Object obj)
		{
			// Takes effect at once, unlike Unity, which carries out the destruction after the
			// current frame's Update loop.
			obj.destroyed = true;
			live.Remove(obj);
			if (obj is GameObject gameObject)
			{
				gameObject.components.ForEach(Destroy);
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) ? (b is null || b.destroyed) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject()
		{
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			Run(component, "Awake");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// A method that no component has is skipped silently, unlike Unity, whose default
		/// SendMessage logs an error when nothing receives it.
		/// </summary>
		public void SendMessage(string methodName)
		{
			foreach (Component component in components.ToArray())
			{
				Run(component, methodName);
			}
		}

		private static void Run(Component component, string methodName) =>
			component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
	}

	// Positions are kept in world space and rotations are not inherited: the parent only forms the
	// hierarchy.
	public class Transform : Component
	{
		public Transform parent { get; set; }

		public Vector3 position { get; set; }

		public Quaternion rotation { get; set; }

		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 up => rotation * Vector3.up;

		public Vector3 forward => rotation * Vector3.forward;

		public bool IsChildOf(Transform parent) => this == parent || (this.parent != null && this.parent.IsChildOf(parent));

		/// <summary>
		/// Unlike Unity's LookAt, which keeps the transform's up towards world up, the shortest arc
		/// here can roll the transform about its forward axis.
		/// </summary>
		public void LookAt(Transform target)
		{
			// Turns forward onto the target by the shortest arc, through the vector half-way between.
			Vector3 half = (Vector3.forward + (target.position - position).normalized).normalized;
			rotation = new Quaternion(-half.y, half.x, 0f, half.z);
		}
	}

	public struct Vector3
	{
		public float x;

		public float y;

		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 one => new Vector3(1f, 1f, 1f);

		public static Vector3 up => new Vector3(0f, 1f, 0f);

		public static Vector3 forward => new Vector3(0f, 0f, 1f);

		public float sqrMagnitude => x * x + y * y + z * z;

		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		/// <summary>
		/// A zero vector gives NaN components here, where Unity returns the zero vector for lengths
		/// under 1e-5.
		/// </summary>
		public Vector3 normalized => this * (1f / magnitude);

		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;

		public static Vector3 operator -(Vector3 a) => a * -1f;

		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		// As in Unity, vectors closer than 1e-5 are equal.
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;

		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	}

	// The default, all zero, rotates nothing, as the identity does.
	public struct Quaternion
	{
		public float x;

		public float y;

		public float z;

		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			Vector3 axis = new Vector3(rotation.x, rotation.y, rotation.z);
			Vector3 twice = Vector3.Cross(axis, point) * 2f;
			return point + twice * rotation.w + Vector3.Cross(axis, twice);
		}
	}

	public static class Mathf
	{
		public static float Abs(float f) => Math.Abs(f);

		public static int Min(int a, int b) => Math.Min(a, b);

		public static float Min(float a, float b) => Math.Min(a, b);

		public static float Max(float a, float b) => Math.Max(a, b);

		public static float Clamp(float value, float min, float max) => (value < min) ? min : ((value > max) ? max : value);

		public static float Exp(float power) => (float)Math.Exp(power);

		public static float Pow(float f, float p) => (float)Math.Pow(f, p);

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
	}

	public static class Time
	{
		/// <summary>
		/// Fixed unless set, unlike Unity's read-only value, which is measured each frame.
		/// </summary>
		public static float deltaTime { get; set; } = 1f / 60f;
	}

	public class Camera : Component
	{
		public float nearClipPlane = 0.3f;
	}

	public class CharacterController : Component
	{
		public float stepOffset = 0.3f;
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}

	public struct RaycastHit
	{
		public float distance;
	}

	public static class Physics
	{
		// The stand-in world has no colliders, so nothing is ever hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default;
			return false;
		}
	}
}

namespace UnityEngine.InputSystem
{
	public class InputAction
	{
		public struct CallbackContext
		{
			public bool performed { get; set; }
		}
	}
}

namespace TMPro
{
	public class TMP_InputField : UnityEngine.MonoBehaviour
	{
		public string text = "";
	}
}
