namespace WestModel
{
	/// <summary>
	/// A Vector3 that serializes as plain x, y, z.
	/// </summary>
	public class Vector3S
	{
		public float x;
		public float y;
		public float z;

		public Vector3S()
		{
		}

		public Vector3S(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public UnityEngine.Vector3 GetVector()
		{
			return new UnityEngine.Vector3(x, y, z);
		}
	}
}
