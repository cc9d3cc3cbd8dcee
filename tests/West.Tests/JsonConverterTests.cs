/*
 * Checks that Vector3Converter writes a Keys array naming x, y and z first, and that plain
 * deserialization reads the same vector back.
 */
using JsonDotNet.Extras.CustomConverters;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class JsonConverterTests
{
	[Fact]
	public void Vector3ConverterWritesItsKeysFirst()
	{
		string json = JsonConvert.SerializeObject(new Vector3(1, 2, 3), new Vector3Converter());
		Assert.StartsWith("{\"Keys\":[\"x\",\"y\",\"z\"],", json);
		Assert.Equal(new Vector3(1, 2, 3), JsonConvert.DeserializeObject<Vector3>(json));
	}
}
