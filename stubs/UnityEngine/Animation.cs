// Stand-in for the Unity engine: legacy Animation (clips by name with a length; play, stop, states) and
// Animator (states by name). Nothing moves on screen, but time runs and a clip's events call their
// function on the object at their time, as Unity's animation events do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }

	[Serializable]
	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	/// <summary>A curve on a property of an object below the animated one; only a game object's active
	/// state (m_IsActive) is animated here.</summary>
	[Serializable]
	public sealed class AnimationCurveBinding
	{
		public string path;
		public string propertyName = "m_IsActive";
		public AnimationCurve curve;
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
		public AnimationEvent[] events = new AnimationEvent[0];
		public AnimationCurveBinding[] curves = new AnimationCurveBinding[0];

		internal void Sample(GameObject target, float time)
		{
			foreach (AnimationCurveBinding b in curves)
			{
				Transform t = b.path == "" ? target.transform : target.transform.Find(b.path);
				if (t != null && b.propertyName == "m_IsActive") t.gameObject.SetActive(b.curve.Evaluate(time) > 0.5f);
			}
		}
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
		internal bool fresh;

		/// <summary>Advances the state by dt, calls the events it passes and stops it at the end unless it loops.</summary>
		internal void Advance(float dt, GameObject target)
		{
			float prev = time;
			time += dt * speed;
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode;
			foreach (AnimationEvent e in clip.events)
			{
				bool hit = speed >= 0 ? (e.time > prev || fresh && e.time >= prev) && e.time <= time : e.time < prev && e.time >= time;
				if (hit) target.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
			}
			fresh = false;
			bool ended = speed >= 0 ? time >= length : time <= 0;
			clip.Sample(target, Mathf.Clamp(time, 0, length));
			if (!ended) return;
			if (mode == WrapMode.Loop) { time = speed >= 0 ? time - length : time + length; fresh = true; }
			else if (mode == WrapMode.ClampForever) time = Mathf.Clamp(time, 0, length);
			else { enabled = false; time = 0; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically { get; set; } = true;
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }
		[NonSerialized] List<AnimationState> states;

		List<AnimationState> States
		{
			get
			{
				if (states == null)
				{
					states = new List<AnimationState>();
					foreach (AnimationClip c in clips.Concat(new[] { clip }).Where(c => c != null).Distinct()) AddClip(c, c.name);
				}
				return states;
			}
		}

		public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }
		public bool isPlaying { get { return States.Any(s => s.enabled); } }
		public IEnumerator GetEnumerator() { return States.ToList().GetEnumerator(); }

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState other in States) if (other != s) { other.enabled = false; other.time = 0; }
			if (!s.enabled) s.fresh = true;
			s.enabled = true;
			return true;
		}
		/// <summary>
		/// Blend here ignores targetWeight and fadeLength and only switches the state on, leaving
		/// the other states playing; Unity fades the state's weight toward targetWeight over
		/// fadeLength.
		/// </summary>
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState s = this[animation];
			if (s != null && !s.enabled) { s.enabled = true; s.fresh = true; }
		}
		/// <summary>
		/// Plays at once with no fade; Unity's CrossFade fades the named animation in and the
		/// others out, over 0.3 seconds by default.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0; } }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
		public void AddClip(AnimationClip clip, string newName) { States.Add(new AnimationState { clip = clip, name = newName }); }
		public void RemoveClip(AnimationClip clip) { States.RemoveAll(s => s.clip == clip); }

		void OnEnable() { if (playAutomatically && clip != null) Play(); }
		void Update()
		{
			foreach (AnimationState s in States.ToArray()) if (s.enabled) s.Advance(Time.deltaTime, gameObject);
		}
	}

	public class Animator : Behaviour
	{
		public AnimationClip[] states = new AnimationClip[0];
		[NonSerialized] AnimationState current;

		public void Play(string stateName)
		{
			AnimationClip c = states.FirstOrDefault(s => s.name == stateName);
			current = c == null ? null : new AnimationState { clip = c, name = stateName, enabled = true, fresh = true, wrapMode = c.wrapMode == WrapMode.Default ? WrapMode.ClampForever : c.wrapMode };
		}
		/// <summary>
		/// transitionDuration and layer are ignored, so the new state starts at once at
		/// normalizedTime; Unity blends into it from the current state over the transition.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
		{
			Play(stateName);
			if (current != null) current.normalizedTime = normalizedTime;
		}
		void Update() { if (current != null && current.enabled) current.Advance(Time.deltaTime, gameObject); }
	}
}
