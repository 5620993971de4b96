using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary Unity can keep in an asset: the values are serialized in a list, a subclass keeps the
/// keys its own way and rebuilds the dictionary after loading.
/// </summary>
[Serializable]
public class UDictionary<TKey, TValue> : ISerializationCallbackReceiver
{
	protected Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
	[SerializeField] protected List<TValue> values = new List<TValue>();

	/// <summary>
	/// A key that is not there reads as the default value (a price without that resource is 0).
	/// </summary>
	public TValue this[TKey key]
	{
		get
		{
			TValue value;
			dictionary.TryGetValue(key, out value);
			return value;
		}
		set { dictionary[key] = value; }
	}

	public virtual void OnAfterDeserialize() {}

	public virtual void OnBeforeSerialize() {}
}
