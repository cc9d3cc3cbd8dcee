using UnityEngine;
namespace tk2dRuntime
{
	/// <summary>
	/// Interface for ForceBuild
	/// </summary>
	public interface ISpriteCollectionForceBuild
	{
		/// <summary>
		/// Returns true if this ForceBuild uses the same collection as passed in
		/// </summary>
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		
		/// <summary>
		/// Force build implementation.
		/// </summary>
		void ForceBuild();
	}
}
