// UnityEngine stand-in: Animator keeps its parameters, ParticleSystem keeps its settings and particles, AudioSource/AudioClip keep their values; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public void SetBool(string name, bool value)
		{
			parameters[name] = value;
		}

		public bool GetBool(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is bool && (bool)v;
		}

		public void SetFloat(string name, float value)
		{
			parameters[name] = value;
		}

		public float GetFloat(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f;
		}

		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
		}

		public int GetInteger(string name)
		{
			object v;
			return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0;
		}

		public void SetTrigger(string name)
		{
			parameters[name] = true;
		}

		public void ResetTrigger(string name)
		{
			parameters.Remove(name);
		}

		/// <summary>
		/// The state name is ignored and nothing changes in this stub, unlike Unity, whose Animator
		/// starts playing that state.
		/// </summary>
		public void Play(string stateName)
		{
		}
	}

	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1
	}

	public class ParticleSystem : Component
	{
		Particle[] particles = new Particle[0];
		bool playing;
		bool paused;

		public struct Particle
		{
			public Vector3 position { get; set; }

			public Vector3 velocity { get; set; }

			public float lifetime { get; set; }

			public float startLifetime { get; set; }

			public float size { get; set; }

			public float rotation { get; set; }

			public Color32 color { get; set; }
		}

		public float startDelay { get; set; }

		public float startRotation { get; set; }

		public float startLifetime { get; set; } = 5f;

		public float startSpeed { get; set; } = 5f;

		public float startSize { get; set; } = 1f;

		public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);

		public float duration { get; set; } = 5f;

		public bool loop { get; set; } = true;

		public bool playOnAwake { get; set; } = true;

		public float playbackSpeed { get; set; } = 1f;

		public float emissionRate { get; set; } = 10f;

		public int maxParticles { get; set; } = 1000;

		public ParticleSystemSimulationSpace simulationSpace { get; set; }

		public float time { get; set; }

		public bool isPlaying
		{
			get { return playing && !paused; }
		}

		public bool isPaused
		{
			get { return paused; }
		}

		public bool isStopped
		{
			get { return !playing; }
		}

		public int particleCount
		{
			get { return particles.Length; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			playing = true;
			paused = false;
			if (withChildren) {
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>()) {
					if (child != this) {
						child.Play(false);
					}
				}
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		/// <summary>
		/// The withChildren flag is ignored here, so only this system stops, while Unity also stops
		/// child systems when it is true.
		/// </summary>
		public void Stop(bool withChildren)
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			paused = true;
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			particles = new Particle[0];
		}

		public void Simulate(float t)
		{
			Simulate(t, true, true);
		}

		/// <summary>
		/// No particles move in this stub. Only time is set (or advanced when restart is false) and
		/// the system pauses, while Unity also steps the particles.
		/// </summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			time = restart ? t : time + t;
			paused = true;
		}

		public void Emit(int count)
		{
			Particle[] grown = new Particle[Math.Min(maxParticles, particles.Length + count)];
			Array.Copy(particles, grown, Math.Min(particles.Length, grown.Length));
			for (int i = particles.Length; i < grown.Length; i++) {
				Particle p = new Particle();
				p.position = transform.position;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				p.size = startSize;
				p.rotation = startRotation;
				p.color = startColor;
				grown[i] = p;
			}
			particles = grown;
		}

		public int GetParticles(Particle[] buffer)
		{
			int n = Math.Min(buffer.Length, particles.Length);
			Array.Copy(particles, buffer, n);
			return n;
		}

		public void SetParticles(Particle[] buffer, int size)
		{
			particles = new Particle[Math.Max(0, Math.Min(size, buffer.Length))];
			Array.Copy(buffer, particles, particles.Length);
		}
	}

	public class AudioClip : Object
	{
		public float length { get; set; }

		public int samples { get; set; }

		public int channels { get; set; } = 1;

		public int frequency { get; set; } = 44100;
	}

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public bool mute { get; set; }

		public bool playOnAwake { get; set; } = true;

		public float time { get; set; }

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = clip != null;
		}

		public void Stop()
		{
			playing = false;
		}

		public void Pause()
		{
			playing = false;
		}

		/// <summary>
		/// Both PlayOneShot overloads do nothing in this stub, unlike Unity, which plays the given
		/// clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}
}
