/*
 * Concrete serializable AssetReference over any UnityEngine.Object, built from a GUID string.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
public class AssetReferenceObject : AssetReferenceT<UnityEngine.Object>
{
    public AssetReferenceObject(string guid) : base(guid)
    {

    }
}
