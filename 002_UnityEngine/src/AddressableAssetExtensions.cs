/*
 * Wraps Addressables.LoadAssetAsync as an extension on AssetReference; the database class below
 * starts both its single and bulk loads through this one method.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UObject = UnityEngine.Object;
using AsyncOperationHandle = UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle;

public static class AddressableAssetExtensions
{
    public static AsyncOperationHandle<T> LoadWithDependencies<T>(this AssetReference assetRef) where T: UnityEngine.Object
    {
		return UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(assetRef);
	}
}
