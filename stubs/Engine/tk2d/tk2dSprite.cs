// Stand-in for 2D Toolkit's sprites, sprite collections and sprite animation as plain state with no drawing.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public string spriteCollectionName;
	public string[] spriteNames = new string[0];
	public Material[] materialInsts = new Material[0];

	public int GetSpriteIdByName(string name) { return System.Array.IndexOf(spriteNames, name); }
}

public class tk2dBaseSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData Collection;
	protected tk2dSpriteCollectionData collectionInst { get { return Collection; } }

	public int spriteId = 0;
	public string spriteName;
	public Color color = Color.white;
	public bool FlipX;

	// Without a collection any name is taken as is.
	public bool SetSprite(string spriteName)
	{
		int id = collectionInst != null ? collectionInst.GetSpriteIdByName(spriteName) : 0;
		if (id < 0) return false;
		spriteId = id;
		this.spriteName = spriteName;
		if (collectionInst != null) UpdateMaterial();
		return true;
	}

	protected virtual void UpdateMaterial() { }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name;
	public int frameCount = 1;
	public float fps = 30f;
	public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name) { return System.Array.Find(clips, c => c.name == name); }
}

// A 'Once' clip stops after frameCount frames at the clip's fps (or ClipFps when set).
public class tk2dAnimatedSprite : tk2dSprite
{
	public tk2dSpriteAnimation anim;

	float clipTime;
	float clipFps = -1f;

	public tk2dSpriteAnimationClip CurrentClip { get; private set; }
	public bool Playing { get; private set; }
	public float ClipFps { get { return clipFps > 0f ? clipFps : (CurrentClip != null ? CurrentClip.fps : 0f); } set { clipFps = value; } }

	// A name the library lacks gets a looping clip of its own, so playing without assets still works.
	public void Play(string name) { Play(name, 0f); }

	public void Play(string name, float clipStartTime)
	{
		tk2dSpriteAnimationClip clip = anim != null ? anim.GetClipByName(name) : null;
		Play(clip ?? new tk2dSpriteAnimationClip { name = name }, clipStartTime);
	}

	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime)
	{
		CurrentClip = clip;
		clipTime = clipStartTime * clip.fps;
		clipFps = -1f;
		Playing = true;
	}

	public void Stop() { Playing = false; }

	public void SetFrame(int currFrame) { clipTime = currFrame; }

	void Update()
	{
		if (!Playing || CurrentClip == null) return;
		clipTime += Time.deltaTime * ClipFps;
		if (CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && clipTime >= CurrentClip.frameCount) Playing = false;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public bool Playing { get; private set; }

	public void Play() { Playing = true; }
}
