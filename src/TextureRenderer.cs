/*
 * Renders a model once through this object's Camera into a texture for a UI widget, then removes
 * itself. SetTexture or SetCardTexture builds the model under container, puts it and all its
 * children on the "TextureRenderer" layer, stores the target and arms readyToRender. The next
 * Update starts GetImage once. GetImage renders into a temporary render texture, copies the pixels
 * into a Texture2D, assigns it to the target and destroys both the model and this object. Without
 * render texture support, fallbackTexture is used instead.
 */
using UnityEngine;
using System.Collections;

public class TextureRenderer : MonoBehaviour {
	
	private Texture source;
	UITexture target;
	
	public GameObject container;
	public Texture fallbackTexture;
	
	private GameObject modelVisualization;
	/// <summary>
	/// Set by the two Set methods and cleared by Update, so each setup starts exactly one capture.
	/// </summary>
	private bool readyToRender = false;
	
	public void SetTexture(GameObject targetModel, UITexture target, Vector3 scale, Vector3 position, Vector3 rotation)
	{
		gameObject.SetActive(true);
		modelVisualization = Helpers.InstantiateToParent(targetModel, container);
		modelVisualization.transform.localScale = scale;
		modelVisualization.transform.localPosition = position;
		// Rotate adds these Euler angles to the instantiated prefab's own rotation instead of
		// replacing it.
		modelVisualization.transform.Rotate(rotation.x, rotation.y, rotation.z);
		modelVisualization.layer = LayerMask.NameToLayer("TextureRenderer");
		// A layer set on a parent does not carry over to its children, so the whole hierarchy is
		// walked.
		SetLayerInChildren(modelVisualization.transform, LayerMask.NameToLayer("TextureRenderer"));
		
		this.target = target;
		readyToRender = true;
		}
		
		public void SetCardTexture(GameObject targetModel, UITexture target, Vector3 scale, Vector3 position, Vector3 rotation, string cardId)
	{
		gameObject.SetActive(true);
		modelVisualization = Helpers.InstantiateToParent(targetModel, container);
		
		RecruitCard card = modelVisualization.GetComponent<RecruitCard>();
		// The card type is applied before the model is scaled, moved and put on the capture layer.
		card.SetType(cardId, true);
		
		modelVisualization.transform.localScale = scale;
		modelVisualization.transform.localPosition = position;
		modelVisualization.transform.Rotate(rotation.x, rotation.y, rotation.z);
		modelVisualization.layer = LayerMask.NameToLayer("TextureRenderer");
		SetLayerInChildren(modelVisualization.transform, LayerMask.NameToLayer("TextureRenderer"));

		this.target = target;
		readyToRender = true;
	}
	
	public void Update()
	{
		if(readyToRender) {
			readyToRender = false;
			StartCoroutine(GetImage());
		}
	}
	
	IEnumerator GetImage() {
		
		if(!SystemInfo.supportsRenderTextures) {
			target.mainTexture = fallbackTexture;
			yield break;
		}

		// Waiting for end of frame lets the frame's normal rendering finish before this camera
		// renders on its own.
		yield return new WaitForEndOfFrame();

		// The captured image takes the widget's size, so a 128x64 widget yields a 128x64 texture.
		int resWidth = target.width;
		int resHeight = target.height;
		// The active render texture is saved here and restored after ReadPixels, so later
		// rendering does not keep drawing into the temporary one.
		RenderTexture currentRT = RenderTexture.active;
		Camera cam = GetComponent<Camera>();
		source = RenderTexture.GetTemporary(resWidth, resHeight, 24); 
		cam.targetTexture = (RenderTexture)source;
		RenderTexture.active = cam.targetTexture; 
		cam.Render(); 
		Texture2D image = new Texture2D(resWidth, resHeight); 
		image.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0, false); 
		// Apply(true, true) uploads the pixels with mipmaps and makes the texture no longer
		// readable on the CPU.
		image.Apply(true, true); 
		RenderTexture.active = currentRT; 
		RenderTexture.ReleaseTemporary(cam.targetTexture); 
		source = image;
		
		if(target != null)
		{
			target.mainTexture = source;
		}
		
		// Destroying the renderer itself means each instance produces a single image.
		Destroy(modelVisualization);
		Destroy(gameObject);

		yield break;
	}
	
	private void SetLayerInChildren(Transform transform, int layer)
	{
		// Depth-first recursion gives every descendant the layer, not just direct children.
		for(int i = 0, count = transform.childCount; i < count; ++i)
		{
			GameObject child = transform.GetChild(i).gameObject;
			child.layer = layer;
			
			SetLayerInChildren(child.transform, layer);
		}
	}
}
