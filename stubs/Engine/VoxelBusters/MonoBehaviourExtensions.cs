// Stand-in for Voxel Busters' native-plugin MonoBehaviour extension; there is no native pause to resume from headless.
using UnityEngine;

namespace VoxelBusters.Utility
{
	public static class MonoBehaviourExtensions
	{
		public static void ResumeUnity(this MonoBehaviour mb) { }
	}
}
