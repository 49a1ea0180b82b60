// UnityEngine stand-in: the set of live scene objects and level loading by registered scene builders (LoadLevel, LoadLevelAsync, OnLevelWasLoaded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Scene
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<GameObject> objectSet = new HashSet<GameObject>();
		internal static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
		internal static string loadedLevelName = "";
		internal static int loadedLevel = -1;
		static string pendingLevel;
		static AsyncOperation pendingOperation;
		static int asyncFrames;

		internal static void Register(GameObject go)
		{
			if (objectSet.Add(go)) {
				objects.Add(go);
			}
		}

		internal static void Unregister(GameObject go)
		{
			if (objectSet.Remove(go)) {
				objects.Remove(go);
			}
		}

		internal static GameObject[] AllObjects()
		{
			return objects.ToArray();
		}

		internal static void RegisterScene(string name, Action build)
		{
			for (int i = 0; i < builders.Count; i++) {
				if (builders[i].Key == name) {
					builders[i] = new KeyValuePair<string, Action>(name, build);
					return;
				}
			}
			builders.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static string NameOf(int index)
		{
			return index >= 0 && index < builders.Count ? builders[index].Key : null;
		}

		internal static void RequestLoad(string name)
		{
			pendingLevel = name;
			pendingOperation = null;
		}

		internal static AsyncOperation RequestLoadAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLevel = name;
			pendingOperation = op;
			asyncFrames = 0;
			return op;
		}

		// Called at the end of every frame: performs a requested level load when it is due.
		internal static bool ProcessLoadDue()
		{
			if (pendingLevel == null) {
				return false;
			}
			if (pendingOperation != null) {
				asyncFrames++;
				pendingOperation.progressValue = Math.Min(0.9f, asyncFrames * 0.3f);
				if (pendingOperation.progressValue < 0.9f || !pendingOperation.allowSceneActivation) {
					return false;
				}
			}
			string name = pendingLevel;
			AsyncOperation op = pendingOperation;
			pendingLevel = null;
			pendingOperation = null;
			Load(name);
			if (op != null) {
				op.done = true;
				op.progressValue = 1f;
			}
			return true;
		}

		static void Load(string name)
		{
			foreach (GameObject go in AllObjects()) {
				if (Object.IsAlive(go) && go.transform.parentTransform == null && !go.dontDestroyOnLoad) {
					Lifecycle.DestroyNow(go);
				}
			}
			int index = -1;
			Action build = null;
			for (int i = 0; i < builders.Count; i++) {
				if (builders[i].Key == name) {
					index = i;
					build = builders[i].Value;
				}
			}
			loadedLevelName = name;
			loadedLevel = index;
			// A name with no registered builder still destroys the current scene here and loads an
			// empty one with loadedLevel -1. Unity instead logs an error for a level not in the
			// build settings and keeps the current scene.
			if (build == null) {
				Debug.LogWarning("Level '" + name + "' has no registered scene builder; loading an empty scene.");
			} else {
				try {
					build();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			Lifecycle.Broadcast("OnLevelWasLoaded", index);
		}

		internal static void Reset()
		{
			foreach (GameObject go in AllObjects()) {
				go.destroyed = true;
				foreach (Component c in go.components) {
					c.destroyed = true;
				}
			}
			objects.Clear();
			objectSet.Clear();
			loadedLevelName = "";
			loadedLevel = -1;
			pendingLevel = null;
			pendingOperation = null;
		}
	}
}
