/*
 * GameObject asset database with a per-component hook that accepts everything by default.
 */
using UnityEngine;

public class ComponentAssetReferenceDatabase<T> : AssetReferenceDatabase<GameObject> where T: Component
{
    public virtual bool OnProcessComponent(ProcessObjectInfo objectInfo, T comp)
    {
		return true;
    }
}
