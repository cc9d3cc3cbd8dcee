using System;

using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Bson
{
	/// <summary>
	/// Represents a BSON Oject Id (id field).
	/// </summary>
	public class BsonObjectId
	{
		/// <summary>
		/// Gets or sets the value of the Object Id.
		/// </summary>
		/// <value>The value of the Object Id.</value>
		public byte[] Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BsonObjectId"/> class.
		/// </summary>
		/// <param name="value">The Object Id value.</param>
		public BsonObjectId(byte[] value)
		{
			ValidationUtils.ArgumentNotNull(value, "value");
			// Requires exactly 12 bytes. The array is stored as given, so later changes to it show
			// through Value.
			if (value.Length != 12)
			{
				throw new Exception("An ObjectId must be 12 bytes");
			}

			Value = value;
		}
	}
}
