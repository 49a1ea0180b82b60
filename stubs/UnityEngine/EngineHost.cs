// UnityEngine stand-in: EngineHost, the stand-in's own frame loop entry points (Post, RegisterScene, Step, RunUntil, Reset, QueueTouch/QueueMouseButton/QueueKey, PauseApplication) and the device's trusted certificates, which the start and the tests drive.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static float levelLoadTime;
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly ConcurrentDictionary<string, X509Certificate2> trusted = new ConcurrentDictionary<string, X509Certificate2>();
		static double lastFrameReal = -1;
		static bool inStep;

		// Thread-safe: runs work on the frame-loop thread at the next frame.
		public static void Post(Action work)
		{
			if (work != null) {
				posted.Enqueue(work);
			}
		}

		// The builder creates a scene's root objects when Application.LoadLevel(Async) loads that name.
		public static void RegisterScene(string name, Action build)
		{
			Scene.RegisterScene(name, build);
		}

		// The OS sending the app to the background (true) or bringing it back (false): OnApplicationPause to every live
		// script of active objects, between frames.
		public static void PauseApplication(bool paused)
		{
			if (inStep) {
				throw new InvalidOperationException("EngineHost.PauseApplication called from inside a frame");
			}
			Lifecycle.Broadcast("OnApplicationPause", paused);
		}

		// The device trusts this certificate for this host ("host:port") beside the system's roots, as a certificate the
		// user installed for that server would be.
		public static void TrustCertificate(string hostAndPort, X509Certificate2 certificate)
		{
			trusted[hostAndPort] = certificate;
		}

		// The HTTP handler of the device's connections (WWW, BestHTTP): a server certificate passes when the system trusts
		// it or when it is the one trusted for that host.
		public static HttpMessageHandler HttpHandler()
		{
			return new HttpClientHandler {
				ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => {
					X509Certificate2 own;
					return errors == SslPolicyErrors.None || (trusted.TryGetValue(request.RequestUri.Authority, out own) && own.Equals(certificate));
				}
			};
		}

		// Queues a finger for Input.touches: Began at the first position on the next frame, one position a frame
		// (Moved, or Stationary when it stays), Ended at the last; a single position is a tap (Began, then Ended).
		// A finger already queued goes on after the earlier one ends. Call on the frame-loop thread (or via Post).
		public static void QueueTouch(int fingerId, params Vector2[] positions)
		{
			Input.QueueTouch(fingerId, positions);
		}

		// Queues a mouse button (0 left) the same way: down at the first position, held, up at the last;
		// Input.mousePosition follows it and stays where it was released.
		public static void QueueMouseButton(int button, params Vector2[] positions)
		{
			Input.QueueMouseButton(button, positions);
		}

		// Queues a key press: GetKeyDown on the next frame, GetKeyUp on the frame after.
		public static void QueueKey(KeyCode key)
		{
			Input.QueueKey(key);
		}

		// Runs one frame: queued input, posted work, fixed steps (FixedUpdate, triggers), Start, Update, coroutines,
		// Invoke timers, LateUpdate, end of frame, destroys, then a pending level load.
		public static void Step()
		{
			if (inStep) {
				throw new InvalidOperationException("EngineHost.Step called from inside a frame");
			}
			inStep = true;
			try {
				AdvanceClock();
				Input.NextFrame();
				RunPosted();
				RunFixedSteps();
				Lifecycle.RunStarts();
				Lifecycle.RunMessage("Update");
				CoroutineRunner.RunPhase(WaitKind.NextFrame);
				Lifecycle.RunInvokes();
				Lifecycle.RunStarts();
				Lifecycle.RunMessage("LateUpdate");
				CoroutineRunner.RunPhase(WaitKind.EndOfFrame);
				Lifecycle.ProcessDestroys();
				if (Scene.ProcessLoadDue()) {
					levelLoadTime = Time.timeValue;
				}
				Lifecycle.ProcessDestroys();
			} finally {
				inStep = false;
			}
		}

		// Steps frames until done() is true or timeoutSeconds have passed, of real time and, at a fixed frame rate, of frames (so
		// a loaded machine that runs fewer frames a second still gives the game that much time); returns done().
		public static bool RunUntil(Func<bool> done, float timeoutSeconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			for (int frame = 0; !done(); frame++) {
				if (watch.Elapsed.TotalSeconds >= timeoutSeconds && frame >= timeoutSeconds * Time.captureFramerate) {
					return done();
				}
				double before = clock.Elapsed.TotalSeconds;
				Step();
				if (Time.captureFramerate <= 0) {
					double spent = clock.Elapsed.TotalSeconds - before;
					if (spent < 0.001) {
						Thread.Sleep(1);
					}
				}
			}
			return true;
		}

		// Destroys every object and clears the scene, coroutines and timers (one fresh world per test); the clock goes on.
		public static void Reset()
		{
			foreach (GameObject go in Scene.AllObjects()) {
				if (Object.IsAlive(go) && go.transform.parentTransform == null) {
					try {
						Lifecycle.DestroyNow(go);
					} catch (Exception e) {
						Debug.LogException(e);
					}
				}
			}
			Scene.Reset();
			Lifecycle.Reset();
			CoroutineRunner.Reset();
			Resources.ClearCache();
			Input.Reset();
			Action ignored;
			while (posted.TryDequeue(out ignored)) {
			}
			// Time, unscaled time and fixed time are left to go on, as a process's clock does: the game's statics (a spell's
			// cooldown end) outlive the world.
			Time.deltaTimeValue = 0f;
			Time.unscaledDeltaTimeValue = 0f;
			Time.frameCountValue = 0;
			Time.timeScale = 1f;
			Time.captureFramerate = 0;
			levelLoadTime = Time.timeValue;
			lastFrameReal = -1;
		}

		static void AdvanceClock()
		{
			double now = clock.Elapsed.TotalSeconds;
			float delta;
			if (Time.captureFramerate > 0) {
				delta = 1f / Time.captureFramerate;
			} else {
				delta = lastFrameReal < 0 ? 0f : (float)(now - lastFrameReal);
				if (delta > Time.maximumDeltaTime) {
					delta = Time.maximumDeltaTime;
				}
			}
			lastFrameReal = now;
			Time.frameCountValue++;
			Time.unscaledDeltaTimeValue = delta;
			Time.unscaledTimeValue += delta;
			Time.deltaTimeValue = delta * Time.timeScale;
			Time.timeValue += Time.deltaTimeValue;
		}

		static void RunPosted()
		{
			int count = posted.Count;
			Action work;
			for (int i = 0; i < count && posted.TryDequeue(out work); i++) {
				try {
					work();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		static void RunFixedSteps()
		{
			float step = Time.fixedDeltaTime;
			if (step <= 0f) {
				return;
			}
			int guard = 0;
			while (Time.fixedTimeValue + step <= Time.timeValue && guard++ < 100) {
				Time.fixedTimeValue += step;
				Time.inFixedStep = true;
				try {
					Lifecycle.RunMessage("FixedUpdate");
					PhysicsWorld.FixedStep();
					CoroutineRunner.RunPhase(WaitKind.FixedUpdate);
				} finally {
					Time.inFixedStep = false;
				}
			}
			if (guard >= 100) {
				Time.fixedTimeValue = Time.timeValue;
			}
		}
	}
}
