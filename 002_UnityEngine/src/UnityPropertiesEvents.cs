/*
 * Concrete serializable UnityEvent types for int, float, string, Color and bool, so Unity can
 * serialize them and show them in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[System.Serializable]
public class IntUnityEvent : UnityEvent<int> { }

[System.Serializable]
public class FloatUnityEvent : UnityEvent<float> { }

[System.Serializable]
public class StringUnityEvent : UnityEvent<string> { }

[System.Serializable]
public class ColorUnityEvent : UnityEvent<Color> { }

[System.Serializable]
public class BoolUnityEvent : UnityEvent<bool> { }
