// A saved component is a name (its id) and its JSON: the pair Serialization.NameObjectPair holds.
global using SerializationPair = Serialization.NameObjectPair;
