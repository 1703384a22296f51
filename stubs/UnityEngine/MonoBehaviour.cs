// Stand-in for the Unity engine: MonoBehaviour with its messages (Awake, OnEnable, Start, Update ...) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken_;
		internal bool started_;
		internal List<Coroutine> coroutines_ = new List<Coroutine>();

		internal override void ResetEngineState()
		{
			awoken_ = false;
			started_ = false;
			coroutines_ = new List<Coroutine>();
		}

		internal override void Activated()
		{
			if (!awoken_)
			{
				awoken_ = true;
				EngineLoop.behaviours_.Add(this);
				Message(this, "Awake");
			}
			if (enabled && !destroyed_ && gameObject.activeInHierarchy)
				Message(this, "OnEnable");
		}

		internal override void Deactivated()
		{
			if (enabled && awoken_)
				Message(this, "OnDisable");
			StopAllCoroutines();
		}

		internal override void Destroyed()
		{
			if (awoken_)
				Message(this, "OnDestroy");
			StopAllCoroutines();
			EngineLoop.behaviours_.Remove(this);
		}

		internal override void BecameEnabled() { if (awoken_) Message(this, "OnEnable"); }
		internal override void BecameDisabled() { if (awoken_) Message(this, "OnDisable"); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(this, routine);
			if (destroyed_ || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				coroutine.done_ = true;
				return coroutine;
			}
			coroutines_.Add(coroutine);
			coroutine.Run();
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines_)
				c.done_ = true;
			coroutines_.Clear();
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> methods_ = new Dictionary<(Type, string), MethodInfo[]>();

		// Calls a message method by name, as Unity does, whatever its visibility; one that returns IEnumerator runs as a coroutine.
		internal static bool Message(object target, string method_name, object value = null)
		{
			Type type = target.GetType();
			if (!methods_.TryGetValue((type, method_name), out MethodInfo[] candidates))
			{
				var found = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == method_name && m.GetParameters().Length <= 1 && !m.IsAbstract && found.All(f => f.GetBaseDefinition() != m.GetBaseDefinition())));
				candidates = found.ToArray();
				methods_[(type, method_name)] = candidates;
			}
			if (candidates.Length == 0)
				return false;
			MethodInfo method = candidates.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0)
				?? candidates[0];
			object[] args = method.GetParameters().Length == 0 ? null : new[] { value ?? DefaultOf(method.GetParameters()[0].ParameterType) };
			try
			{
				object result = method.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				EngineLoop.LogException(e.InnerException);
			}
			return true;
		}

		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
	}

	public class YieldInstruction
	{
		// True while a coroutine that yields this must wait.
		internal virtual bool keepWaiting { get { return false; } }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;
		public WaitForSeconds(float seconds) { seconds_ = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		internal override bool keepWaiting { get { return !isDone; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner_;
		readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
		object waiting_for_;
		float resume_time_;
		int resume_frame_;
		internal bool done_;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			owner_ = owner;
			stack_.Push(routine);
		}

		internal override bool keepWaiting { get { return !done_; } }

		// Runs the routine up to its next yield.
		internal void Run()
		{
			while (!done_ && stack_.Count > 0)
			{
				IEnumerator top = stack_.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					EngineLoop.LogException(e);
					break;
				}
				if (!moved)
				{
					stack_.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack_.Push(nested);
					continue;
				}
				waiting_for_ = top.Current;
				resume_frame_ = Time.frameCount + 1;
				if (waiting_for_ is WaitForSeconds wait)
					resume_time_ = Time.time + wait.seconds_;
				return;
			}
			done_ = true;
			owner_.coroutines_.Remove(this);
		}

		internal bool Ready(bool end_of_frame)
		{
			if (waiting_for_ is WaitForEndOfFrame)
				return end_of_frame;
			if (end_of_frame)
				return false;
			if (waiting_for_ is WaitForSeconds)
				return Time.time >= resume_time_;
			if (waiting_for_ is YieldInstruction instruction)
				return !instruction.keepWaiting && Time.frameCount >= resume_frame_;
			return Time.frameCount >= resume_frame_;
		}
	}
}
