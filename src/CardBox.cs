/*
 * Shows a deck box whose box and ribbon can switch to sepia materials and back, and plays named
 * animation clips on it.
 */
using UnityEngine;

public class CardBox : MonoBehaviour {

	public Renderer BoxRenderer;
	public Material SepiaBoxMaterial;
	
	public Renderer RibbonRenderer;
	public Material SepiaRibbonMaterial;
	
	public Animation Animation;
	
	public WestModel.DeckName DeckName { get; protected set; }
	
	public void SetType(WestModel.DeckName name, bool sepia) {
		DeckName = name;
		
		// The renderer materials in use are stored before switching to sepia so that a later
		// non-sepia call can restore them.
		if (sepia) {
			// The isSepia guard keeps repeated sepia calls from storing the sepia materials as the
			// originals. A non-sepia call before any sepia call leaves the materials unchanged.
			if (!isSepia) {
				originalBox = BoxRenderer.material;
				originalRibbon = RibbonRenderer.material;
			}
			BoxRenderer.material = SepiaBoxMaterial;
			RibbonRenderer.material = SepiaRibbonMaterial;			
			isSepia = true;
		} else {
			isSepia = false;
			if (originalBox != null) {
				BoxRenderer.material = originalBox;
			}
			
			if (originalRibbon != null) {
				RibbonRenderer.material = originalRibbon;
			}
		}
	}
	
	private Material originalBox;
	private Material originalRibbon;
	private bool isSepia;
	
	public void StopAnimation() {
		Animation.Stop();
	}
	
	public void SetAnimation(AnimationClip clip) {
		// Clips are played by name, so the clip must already belong to the Animation component.
		Animation.Play(clip.name);
	}
}
