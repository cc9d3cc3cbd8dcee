/*
 * Marks a rectangular, grid-aligned area of the town and draws a visualizer over it. The class
 * runs in edit mode too. There, Awake makes sure a VisualRoot child exists and holds one
 * visualizer instance. In play mode Awake hides the visualizer, and ShowHighlight shows it and
 * fades it out over one second. Only while the visualizer is active, Update snaps VisualRoot to
 * the centre of the area's grid cells and sizes and turns the visualizer to gridSize. GetAreas
 * returns every area in the scene, sorted by name.
 */
using UnityEngine;
using System;
using System.Collections;

[ExecuteInEditMode]
public class TownArea : MonoBehaviour
{
    public GameObject visualizerObjectPrefab;
    /// <summary>
    /// Size in grid cells; Update uses it for the centring offset and for the visualizer scale of
    /// 10 per cell.
    /// </summary>
    public Vector2 gridSize = Vector2.one;
    [HideInInspector]
    public GameObject visualRoot;
    public GameObject obstacles;
    /// <summary>
    /// Written by Update with the floored grid cell the area's position falls in.
    /// </summary>
    public Vector2 gridPosition;

    private GameObject visualizerObject;
    private Material visualizerMaterial;
    private Color visualizerStartColor;
    private TownView townView;


    public virtual void Awake()
    {
        // When "Town" is missing, Awake returns before townView and visualRoot are set up, and
        // Update then does nothing.
        GameObject town = GameObject.Find("Town");
        if (town == null)
        {
            Debug.LogError("Town object not found!");
            return;
        }
        townView = town.GetComponent<TownView>();

        if (visualRoot == null)
        {
            // An existing VisualRoot child is reused; otherwise one is created with an identity
            // local transform.
            Transform newVisualRoot = transform.Find("VisualRoot");
            if (newVisualRoot != null)
            {
                visualRoot = newVisualRoot.gameObject;
            }
            else
            {
                visualRoot = new GameObject("VisualRoot");
                visualRoot.transform.parent = transform;
                visualRoot.transform.localPosition = Vector3.zero;
                visualRoot.transform.localRotation = Quaternion.identity;
                visualRoot.transform.localScale = Vector3.one;
            }
        }

        // Only the first child of VisualRoot is taken as the visualizer.
        foreach(Transform child in visualRoot.transform)
        {
            visualizerObject = child.gameObject;
            break;
        }

        if(Application.isPlaying)
        {
            MeshRenderer renderer = visualizerObject != null ? visualizerObject.GetComponentInChildren<MeshRenderer>() : null;
            if(renderer != null)
            {
                // Renderer.material gives this renderer its own material instance, so the fade
                // changes only this area.
                visualizerMaterial = renderer.material;
                visualizerStartColor = visualizerMaterial.color;
            }

            if (visualizerObject != null)
            {
                visualizerObject.SetActive(false);
            }
        }
        else
        {
            // The prefab is instantiated only when no visualizer exists yet, so repeated edit-mode
            // Awake calls do not stack copies.
            if (visualizerObject == null && visualizerObjectPrefab != null)
            {
                visualizerObject = Helpers.InstantiateToParent(visualizerObjectPrefab, visualRoot);
            }
        }
    }

    public void ShowHighlight()
    {
        StartCoroutine("ShowHighlightAsync");
    }

    private IEnumerator ShowHighlightAsync()
    {
        // Without a material, for example when there is no MeshRenderer, the highlight does
        // nothing.
        if (visualizerMaterial == null)
        {
            yield break;
        }

        visualizerObject.SetActive(true);
        visualizerMaterial.color = visualizerStartColor;

        float time = 0;
        const float highlightDuration = 1;
        // Alpha falls linearly from the start alpha toward 0 while RGB is kept. With a start alpha
        // of 0.8, alpha is 0.4 at 0.5 s; the object is then deactivated.
        while(time < highlightDuration)
        {
            float relativeTime = time / highlightDuration;
            visualizerMaterial.color = new Color(visualizerMaterial.color.r, visualizerMaterial.color.g, visualizerMaterial.color.b,
                Mathf.Lerp(visualizerStartColor.a, 0, relativeTime));

            time += Time.deltaTime;
            yield return null;
        }

        visualizerObject.SetActive(false);        
    }

    public virtual void Update()
    {
        // Grid alignment is only computed while the visualizer is visible.
        if (townView == null || visualizerObject == null || visualizerObject.activeSelf == false)
        {
            return;
        }

        // The area's world position is converted into the town's local space before it is mapped
        // to grid coordinates.
        Vector3 localPos = townView.transform.InverseTransformPoint(transform.position);
        Vector2 newGridPos = new Vector2();
        townView.GetGridPosition(ref localPos, ref newGridPos);

        // Flooring gives the cell the area starts in, so gridPosition - newGridPos below is minus
        // the fractional part.
        Vector2 newGridPosFloor = new Vector2(Mathf.Floor(newGridPos.x), Mathf.Floor(newGridPos.y));
        if (gridPosition != newGridPosFloor)
        {
            gridPosition = newGridPosFloor;
        }

        //Align to the center of the grid unit
        Vector3 visualPosition = new Vector3();
        // The fractional offset is removed to reach the cell corner, then half the area is added.
        // With newGridPos.x 3.3 and gridSize.x 2, the offset is (3 - 3.3 + 1) * gridScale = 0.7 *
        // gridScale. A y of 0.1 lifts the visualizer just above the ground.
        visualPosition.x = ((gridPosition.x - newGridPos.x) + gridSize.x * 0.5f) * townView.gridScale;
        visualPosition.y = 0.1f;
        visualPosition.z = ((gridPosition.y - newGridPos.y) + gridSize.y * 0.5f) * townView.gridScale;
        if (visualRoot.transform.localPosition != visualPosition)
        {
            visualRoot.transform.localPosition = visualPosition;
        }

        Vector3 currentLocalPos = Vector3.zero; 
        if (visualizerObject.transform.localPosition != currentLocalPos)
        {
            visualizerObject.transform.localPosition = currentLocalPos;
        }

        Vector3 objectScale;
        Quaternion targetRotation;
        // The 90° turn about the x axis lays the visualizer flat. For areas taller than wide, the
        // scale axes are swapped and a -90° yaw is added. gridSize (1,3) gives scale (30,10,1),
        // turned so its long side runs along grid y.
        if (gridSize.y > gridSize.x)
        {
            objectScale = new Vector3(10 * gridSize.y, 10 * gridSize.x, 1);
            targetRotation = townView.transform.rotation * Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.AngleAxis(90, Vector3.right);
        }
        else
        {
            objectScale = new Vector3(10 * gridSize.x, 10 * gridSize.y, 1);
            targetRotation = townView.transform.rotation * Quaternion.AngleAxis(90, Vector3.right);
        }

        if (visualizerObject.transform.rotation != targetRotation)
        {
            visualizerObject.transform.rotation = targetRotation;
        }

        if (visualizerObject.transform.localScale != objectScale)
        {
            visualizerObject.transform.localScale = objectScale;
        }
    }

    public static TownArea[] GetAreas()
    {
        TownArea[] areas = FindObjectsOfType<TownArea>();
        // Sorting by GameObject name gives a fixed order that does not depend on what
        // FindObjectsOfType returns.
        Array.Sort(areas, delegate(TownArea a, TownArea b) { return a.gameObject.name.CompareTo(b.gameObject.name); });
        return areas;
    }
}
