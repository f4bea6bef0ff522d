/*
 * A serializable pair of two strings, a name and its object data, set together through the
 * constructor.
 */
using System;

namespace Serialization
{
    [Serializable]
    public struct NameObjectPair
    {
        public string Name;
        public string ObjectData;

        public NameObjectPair(String name, String data)
        {
            Name = name;
            ObjectData = data;
        }
    }
}
