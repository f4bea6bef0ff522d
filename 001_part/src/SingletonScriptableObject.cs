/*
 * Lazily finds and caches one loaded object of type T, exposed through a static Instance property.
 */
using UnityEngine;

using System.Linq;

public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            // Unity's bool check treats a destroyed object as false, so a stale cache triggers a
            // new search.
            if (s_instance)
            {
                return s_instance;
            }

            s_instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();

            return s_instance;
        }
    }
}
