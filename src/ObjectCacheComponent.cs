using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide cache of objects derived from other objects, keyed by the source.
/// </summary>
public class ObjectCacheComponent : MonoBehaviour
{
	private Dictionary<Object, Object> cache = new Dictionary<Object, Object>();

	public Object Get(Object key)
	{
		Object value;
		cache.TryGetValue(key, out value);
		return value;
	}

	public void Put(Object key, Object value)
	{
		cache[key] = value;
	}
}
