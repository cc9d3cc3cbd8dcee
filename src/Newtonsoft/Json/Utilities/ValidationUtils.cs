using System;

namespace Newtonsoft.Json.Utilities
{
	// The package keeps its own ValidationUtils internal; BsonObjectId needs this one check of it.
	internal static class ValidationUtils
	{
		public static void ArgumentNotNull(object value, string parameterName)
		{
			if (value == null)
				throw new ArgumentNullException(parameterName);
		}
	}
}
