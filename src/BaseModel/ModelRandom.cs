using System.Collections.Generic;

namespace BaseModel
{
	/// <summary>
	/// Deterministic random numbers (Park-Miller, multiplier 48271), so that client and server draw the
	/// same sequence from the same seed. Seed and State are saved with the model that owns it.
	/// </summary>
	public class ModelRandom
	{
		const int Modulus = 2147483647;
		const int Multiplier = 48271;

		public ModelRandom(int seed)
		{
			Seed = seed;
			State = (int)((uint)seed % (Modulus - 1)) + 1;
		}

		public int Seed { get; set; }

		public int State { get; set; }

		/// <summary>
		/// A fraction in [0,1), a multiple of 2^-24.
		/// </summary>
		public float Next()
		{
			Step();
			return (State >> 7) / 16777216f;
		}

		/// <summary>
		/// An integer in [0,n); n itself is never returned.
		/// </summary>
		public int Next(int n)
		{
			Step();
			return (int)((long)(State - 1) * n / (Modulus - 1));
		}

		/// <summary>
		/// An integer in [min,max], both ends included.
		/// </summary>
		public int GetRandomInRange(int min, int max)
		{
			return min + Next(max - min + 1);
		}

		/// <summary>
		/// With remove set, the drawn element is also taken out of the list.
		/// </summary>
		public T GetRandomElement<T>(IList<T> list, bool remove = false)
		{
			int index = Next(list.Count);
			T element = list[index];
			if (remove)
			{
				list.RemoveAt(index);
			}
			return element;
		}

		void Step()
		{
			State = (int)((long)State * Multiplier % Modulus);
		}
	}
}
