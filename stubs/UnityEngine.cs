// Stand-in for the Unity engine: a scene of components that runs frames on a simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) {}
	}

	public class HideInInspectorAttribute : Attribute {}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key)
		{
			return ints.GetValueOrDefault(key);
		}

		public static void SetInt(string key, int value)
		{
			ints[key] = value;
		}
	}

	public class WaitForSeconds
	{
		internal long ms;

		public WaitForSeconds(float seconds)
		{
			ms = (long)(seconds * 1000);
		}
	}

	public class Object
	{
		public static Object FindObjectOfType(Type type)
		{
			return Scene.components.Find(type.IsInstanceOfType);
		}

		/// <summary>
		/// Does nothing in this stub, while Unity keeps the object through scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {}

		public static void Destroy(Object target)
		{
			// Accepts only a GameObject, so passing a component throws here, and it removes the
			// object at once with OnDisable; Unity accepts any Object and destroys it after the
			// current frame's update loop.
			var component = ((GameObject)target).component;
			if (Scene.components.Remove(component) && component.enabled)
				Scene.Call(component, "OnDisable");
		}
	}

	public class GameObject : Object
	{
		internal MonoBehaviour component;
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject;
		internal bool enabled, started;

		public MonoBehaviour()
		{
			gameObject = new GameObject { component = this };
		}

		public static void print(object message)
		{
			Console.WriteLine(message);
		}

		public void StartCoroutine(string methodName)
		{
			var routine = (IEnumerator)Scene.Call(this, methodName);
			Scene.Step(new Scene.Coroutine { owner = this, name = methodName, routine = routine });
		}

		public void StopCoroutine(string methodName)
		{
			Scene.coroutines.RemoveAll(c => c.owner == this && c.name == methodName);
		}
	}

	/// <summary>
	/// The stand-in's own scene: adds components as a scene object has them and runs frames of 100 ms.
	/// </summary>
	public static class Scene
	{
		internal class Coroutine
		{
			public MonoBehaviour owner;
			public string name;
			public IEnumerator routine;
			public long resumeAt;
		}

		internal static List<MonoBehaviour> components = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static long now;

		/// <summary>
		/// Adds a component whose inspector values are set before Awake and OnEnable; Start runs on the next frame.
		/// </summary>
		public static T Add<T>(Action<T> inspector) where T : MonoBehaviour, new()
		{
			var component = new T();
			inspector(component);
			components.Add(component);
			Call(component, "Awake");
			if (components.Contains(component))
			{
				component.enabled = true;
				Call(component, "OnEnable");
			}
			return component;
		}

		/// <summary>
		/// Runs frames until the clock has gone on the given seconds; at least one frame.
		/// </summary>
		public static void Run(float seconds)
		{
			var end = now + (long)(seconds * 1000);
			do
			{
				now += 100;
				foreach (var component in components.ToArray())
				{
					if (!component.started && components.Contains(component))
					{
						component.started = true;
						Call(component, "Start");
					}
				}
				foreach (var coroutine in coroutines.ToArray())
				{
					if (coroutine.resumeAt <= now && coroutines.Remove(coroutine))
						Step(coroutine);
				}
			}
			while (now < end);
		}

		internal static object Call(MonoBehaviour component, string methodName)
		{
			var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return method?.Invoke(component, null);
		}

		internal static void Step(Coroutine coroutine)
		{
			if (!components.Contains(coroutine.owner) || !coroutine.routine.MoveNext())
				return;
			coroutine.resumeAt = now + ((coroutine.routine.Current as WaitForSeconds)?.ms ?? 0);
			coroutines.Add(coroutine);
		}
	}
}
