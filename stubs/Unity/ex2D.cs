// ex2D replacement: a small working stand-in for the ex2D plug-in's sprite animation that the game calls.
// Clips play over game time and send their events' messages to the object; nothing is drawn.
using System;
using UnityEngine;

public class exSpriteAnimClip : UnityEngine.Object {
	public class EventInfo {
		public float time;
		public string methodName;
		public int intParam;
	}

	public float length;
	public bool loop;
	public EventInfo[] events;

	public exSpriteAnimClip(string name, float length, bool loop, params EventInfo[] events) {
		this.name = name;
		this.length = length;
		this.loop = loop;
		this.events = events;
		Array.Sort(this.events, (a, b) => a.time.CompareTo(b.time));
	}
}

public class exSprite : MonoBehaviour {}

public class exSpriteAnimation : MonoBehaviour {
	public exSpriteAnimClip[] animations = new exSpriteAnimClip[0];
	public exSpriteAnimClip defaultAnimation;
	[NonSerialized] exSpriteAnimClip playing;
	[NonSerialized] float time;
	[NonSerialized] int nextEvent;

	public void Play(string clipName) {
		playing = Array.Find(animations, c => c.name == clipName);
		time = 0;
		nextEvent = 0;
	}

	void Update() {
		exSpriteAnimClip clip = playing;
		if (clip == null) return;
		time += Time.deltaTime;
		while (true) {
			while (nextEvent < clip.events.Length && clip.events[nextEvent].time <= time + 1e-4f) {
				exSpriteAnimClip.EventInfo e = clip.events[nextEvent++];
				SendMessage(e.methodName, e.intParam);
				if (playing != clip) return;
			}
			if (time + 1e-4f < clip.length) return;
			if (!clip.loop || clip.length <= 0) { playing = null; return; }
			time -= clip.length;
			nextEvent = 0;
		}
	}
}
