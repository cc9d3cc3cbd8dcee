/*
 * Chooses the renderer material for an animated character sprite by indexing the collection's
 * material instances with the rank from its CharacterRankSetter. A defeated character gets a copy
 * of its rank material with depth writes off and a render queue one lower. That copy is made once
 * and shared through a cache component on a scene object named DefeatedMaterials.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterAnimatedSprite : tk2dAnimatedSprite
{
    CharacterRankSetter rankSetter;
    Material defeatedMaterial;
    private ObjectCacheComponent defeatedMaterials;

    protected override void UpdateMaterial()
    {
        int rank = 0;  
        bool defeated = false;

        if (rankSetter == null)
        {
            rankSetter = GetComponent<CharacterRankSetter>();
        }

        if (rankSetter != null)
        {
            rank = rankSetter.Rank;
            defeated = rankSetter.DefeatedVersion;

            if (defeated && rank < collectionInst.materialInsts.Length)
            {
                if (defeatedMaterials == null)
                {
                    var go = GameObject.Find("DefeatedMaterials");
                    if (go == null)
                    {
                        go = new GameObject("DefeatedMaterials");
                        go.AddComponent<ObjectCacheComponent>();
                    }
                    defeatedMaterials = go.GetComponent<ObjectCacheComponent>();
                }

                // The cache is keyed by the rank material, so every defeated sprite of the same
                // rank reuses one copy.
                defeatedMaterial = defeatedMaterials.Get(collectionInst.materialInsts[rank]) as Material;
                if (defeatedMaterial == null)
                {
                    defeatedMaterial = new Material(collectionInst.materialInsts[rank]);
                    defeatedMaterial.SetInt("_ZWrite", 0);
                    defeatedMaterial.renderQueue--;
                    defeatedMaterials.Put(collectionInst.materialInsts[rank], defeatedMaterial);
                }
            }
        }
        else
        {
            Debug.LogWarning("CharacterAnimatedSprite without CharacterRankSetter");
        }

        // Safeguard
        if (rank >= collectionInst.materialInsts.Length)
        {
            // A rank past the end of the array only logs this error and leaves the renderer's
            // material as it is.
            Debug.LogError("No material defined for rank " + rank + " in sprite collection data for " + collectionInst.spriteCollectionName);
            return;
        }

        var r = GetComponent<Renderer>();
        // Assigning only when the shared material differs avoids setting the material again on
        // every update.
        if (defeatedMaterial != null && r.sharedMaterial != defeatedMaterial
            || defeatedMaterial == null && r.sharedMaterial != collectionInst.materialInsts[rank])
        {
            r.material = defeatedMaterial ?? collectionInst.materialInsts[rank];
        }
    }
}
