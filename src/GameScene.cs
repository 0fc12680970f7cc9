// The scene: Unity would load it; here this class builds the objects it holds, in the order the code needs.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GameScene
{
	static List<GameObject> _roots;

	public static void Load()
	{
		_roots = new List<GameObject>();

		WordFilter wordFilter = Add<WordFilter>("WordFilter");
		wordFilter.badwordsData = Data("badwords.txt");

		foreach (GameObject root in _roots)
			root.SetActive(true);
	}

	// A root object, inactive until the whole scene is built, as Unity sets every field before the first Awake.
	static T Add<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		_roots.Add(go);
		return go.AddComponent<T>();
	}

	public static TextAsset Data(string fileName)
	{
		return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", fileName)));
	}
}
