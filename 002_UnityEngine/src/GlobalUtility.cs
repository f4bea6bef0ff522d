/*
 * Scans the Assets/Resources folder on disk and turns asset files into Resources.Load-style paths,
 * optionally loading each asset, and strips the directory part from a path. The two Resources
 * helpers use the same path-trimming step, so a change to one should be made in the other as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GlobalUtility
{
    public static List<Pair<T, string>> GetResourcesObjectsInEditor<T>(string resourcesFolderPath, string assetExtension, SearchOption searchOption = SearchOption.AllDirectories) where T : UnityEngine.Object
	{
		string baseFolderPath = Path.Combine(Application.dataPath, "Resources/");
		var fileList = Directory.GetFiles(baseFolderPath + resourcesFolderPath, "*" + assetExtension, searchOption);
		List<Pair<T, string>> assetList = new List<Pair<T, string>>(fileList.Length);
		foreach (var file in fileList)
		{
			// Cuts off the base folder prefix and the extension; e.g. file
			// ".../Assets/Resources/Items/Sword.asset" with extension ".asset" gives
			// "Items/Sword".
			string friendlyResourcesPath = file.Substring(baseFolderPath.Length, file.Length - assetExtension.Length - baseFolderPath.Length);
			T asset = Resources.Load<T>(friendlyResourcesPath);
			assetList.Add(new Pair<T, string>(asset, friendlyResourcesPath));
		}
		return assetList;
	}

	public static List<string> GetResourcesObjectPathsInEditor<T>(string resourcesFolderPath, string assetExtension, SearchOption searchOption = SearchOption.AllDirectories) where T : UnityEngine.Object
	{
		string baseFolderPath = Path.Combine(Application.dataPath, "Resources/");
		var fileList = Directory.GetFiles(baseFolderPath + resourcesFolderPath, "*" + assetExtension, searchOption);
		List<string> assetList = new List<string>(fileList.Length);
		foreach (var file in fileList)
		{
			string friendlyResourcesPath = file.Substring(baseFolderPath.Length, file.Length - assetExtension.Length - baseFolderPath.Length);
			assetList.Add(friendlyResourcesPath);
		}
		return assetList;
	}

	public static string GetFileName(string path)
	{
		// Walks backwards to the last '/' or '\\' and returns what follows it, e.g. "a/b.png"
		// gives "b.png"; "a/" gives an empty string, and a path with no separator comes back
		// unchanged.
		for (int idx = path.Length - 1; idx >= 0; idx--)
		{
			if (path[idx] == '/' || path[idx] == '\\')
			{
				return path.Substring(Mathf.Min(path.Length - 1, idx + 1), path.Length - idx - 1);
			}
		}
		return path;
	}
}
