using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnumDictionary: UDictionary<System.Enum, int>
{   
	// A list of our keys (enumerator values) that Unity can serialize.
	[SerializeField] List<int> intKeys = new List<int>();
	
	// The name of the enum type we saved.
	// This allows us to restore the dictionary at runtime.
	[SerializeField] string TKeyType;

	public EnumDictionary () {}

	public override void OnAfterDeserialize()
	{
		Type keyType = Type.GetType(TKeyType);

		dictionary.Clear();

		// convert our int list to our enumerated dictionary keys.
		for (int i = 0; i < intKeys.Count; i++)
		{
			// Keys and values are paired by index, so intKeys and values must hold the same count;
			// the enum type is rebuilt from the saved name.
			dictionary.Add((Enum.ToObject(keyType, intKeys[i]) as System.Enum), values[i]);
		}
	}

	public override void OnBeforeSerialize()
	{
		// Clear our list in Unity.
		intKeys.Clear();
		values.Clear();

		foreach (KeyValuePair<System.Enum, int> kvp in dictionary)
		{
			// Each key is stored as its int value; enum values outside the int range would not
			// round-trip.
			intKeys.Add(Convert.ToInt32(kvp.Key));
			values.Add(kvp.Value);
			// The type name is taken from the last key, so all keys must share one enum type.
			TKeyType = kvp.Key.GetType().AssemblyQualifiedName;
		}

	}
}
