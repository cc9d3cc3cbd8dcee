/*
 * Builds a flat rectangular frame mesh in the z = 0 plane as a 3×3 grid of quads. It has four
 * corner quads of borderWidth by borderHeight, four edge quads that stretch between them, and one
 * center quad. GenerateDeploymentArea fills the vertex, triangle, normal and UV arrays and hands
 * them to a Mesh on this object's MeshFilter, reusing the same Mesh on later calls. The origin is
 * the top-left corner, and the area extends right along +x and down along -y.
 */
using UnityEngine;

public class DeploymentAreaMesh : MonoBehaviour 
{
    private MeshFilter filter;
    private MeshRenderer meshRenderer;
    private Mesh mesh;
    private Vector3[] verts;
    private int[] tris;
    private Vector3[] normals;
    private Vector2[] uvs;

    private void Start()
    {
    }

    /// <summary>
    /// Expects borderWidth to be at most width / 2 and borderHeight at most height / 2; beyond
    /// that, the edge and center quads get reversed extents. For example, width 200, height 100 and
    /// both borders 16 give a center quad spanning x 16..184 and y -16..-84.
    /// </summary>
    public void GenerateDeploymentArea(float height, float width, float borderHeight, float borderWidth)
    {
        // Every quad owns four vertices of its own (9 quads × 4 = 36). Positions therefore repeat
        // where quads meet, so each copy can carry a different UV.
        verts = new Vector3[36];

        verts[0] = new Vector3(0, 0, 0);
        verts[1] = new Vector3(borderWidth, 0, 0);
        verts[2] = new Vector3(borderWidth, 0, 0);
        verts[3] = new Vector3(width - borderWidth, 0, 0);
        verts[4] = new Vector3(width - borderWidth, 0, 0);
        verts[5] = new Vector3(width, 0, 0);

        // Row at y = -borderHeight: the bottoms of the top three quads and the outer top corners
        // of the left and right edge quads.
        verts[6] = new Vector3(0, -borderHeight, 0);
        verts[7] = new Vector3(0, -borderHeight, 0);
        verts[8] = new Vector3(borderWidth, -borderHeight, 0);
        verts[9] = new Vector3(borderWidth, -borderHeight, 0);
        verts[10] = new Vector3(width - borderWidth, -borderHeight, 0);
        verts[11] = new Vector3(width - borderWidth, -borderHeight, 0);
        verts[12] = new Vector3(width, -borderHeight, 0);
        verts[13] = new Vector3(width, -borderHeight, 0);

        // Row at y = -(height - borderHeight): the outer bottom corners of the left and right edge
        // quads and the tops of the bottom three quads.
        verts[14] = new Vector3(0, -(height - borderHeight), 0);
        verts[15] = new Vector3(0, -(height - borderHeight), 0);
        verts[16] = new Vector3(borderWidth, -(height - borderHeight), 0);
        verts[17] = new Vector3(borderWidth, -(height - borderHeight), 0);
        verts[18] = new Vector3(width - borderWidth, -(height - borderHeight), 0);
        verts[19] = new Vector3(width - borderWidth, -(height - borderHeight), 0);
        verts[20] = new Vector3(width, -(height - borderHeight), 0);
        verts[21] = new Vector3(width, -(height - borderHeight), 0);

        // Bottom row at y = -height, used by the bottom corner and bottom edge quads.
        verts[22] = new Vector3(0, -(height), 0);
        verts[23] = new Vector3(borderWidth, -height, 0);
        verts[24] = new Vector3(borderWidth, -(height), 0);
        verts[25] = new Vector3(width - borderWidth, -(height), 0);
        verts[26] = new Vector3(width - borderWidth, -height, 0);
        verts[27] = new Vector3(width, -height, 0);

        // Inner top corners for the middle row: 28 for the left edge, 29 and 30 for the center, 31
        // for the right edge.
        verts[28] = new Vector3(borderWidth, -borderHeight, 0);
        verts[29] = new Vector3(borderWidth, -borderHeight, 0);
        verts[30] = new Vector3(width - borderWidth, -borderHeight, 0);
        verts[31] = new Vector3(width - borderWidth, -borderHeight, 0);

        // Inner bottom corners for the middle row: 32 for the left edge, 33 and 34 for the center,
        // 35 for the right edge.
        verts[32] = new Vector3(borderWidth, -(height - borderHeight), 0);
        verts[33] = new Vector3(borderWidth, -(height - borderHeight), 0);
        verts[34] = new Vector3(width - borderWidth, -(height - borderHeight), 0);
        verts[35] = new Vector3(width - borderWidth, -(height - borderHeight), 0);

        // Two triangles per quad across nine quads gives 18 triangles and 54 indices. Every
        // triangle starts at its quad's top-left vertex and runs the same rotational way, so all
        // faces share one winding.
        tris = new int[54];

        // Top row of quads: left corner, top edge, right corner.
        tris[0] = 0;
        tris[1] = 8;
        tris[2] = 6;
        tris[3] = 0;
        tris[4] = 1;
        tris[5] = 8;
        tris[6] = 2;
        tris[7] = 10;
        tris[8] = 9;
        tris[9] = 2;
        tris[10] = 3;
        tris[11] = 10;
        tris[12] = 4;
        tris[13] = 12;
        tris[14] = 11;
        tris[15] = 4;
        tris[16] = 5;
        tris[17] = 12;
        // Middle row: left edge, center, right edge, whose inner corners come from vertices 28–35.
        tris[18] = 7;
        tris[19] = 28;
        tris[20] = 32;
        tris[21] = 7;
        tris[22] = 32;
        tris[23] = 14;
        tris[24] = 29;
        tris[25] = 30;
        tris[26] = 34;
        tris[27] = 29;
        tris[28] = 34;
        tris[29] = 33;
        tris[30] = 31;
        tris[31] = 13;
        tris[32] = 20;
        tris[33] = 31;
        tris[34] = 20;
        tris[35] = 35;
        // Bottom row: left corner, bottom edge, right corner.
        tris[36] = 15;
        tris[37] = 16;
        tris[38] = 23;
        tris[39] = 15;
        tris[40] = 23;
        tris[41] = 22;
        tris[42] = 17;
        tris[43] = 18;
        tris[44] = 25;
        tris[45] = 17;
        tris[46] = 25;
        tris[47] = 24;
        tris[48] = 19;
        tris[49] = 21;
        tris[50] = 27;
        tris[51] = 19;
        tris[52] = 27;
        tris[53] = 26;

        // Every vertex gets the normal Vector3.back (-z), because the whole mesh lies in the z = 0
        // plane.
        normals = new Vector3[36];
        for (int i = 0; i < normals.Length; i++) {
            normals[i] = Vector3.back;
        }

        // 1 tile is 16 pixels at the moment ie. 15 pixels of the tile and 1 px to
        // the neighboring tile. The texture atlas chop on this graphic is limited to 1 px
        // so it is safer to use 0..1 coordinate system even from the mesh.
        float offsetInUV = Mathf.InverseLerp(0, 16, 15);

        // One UV per vertex, using 0, 1 and offsetInUV, which works out to 15/16 = 0.9375.
        uvs = new Vector2[36];

        uvs[0] = new Vector2(0f, 1f);
        uvs[1] = new Vector2(1f, 1f);
        uvs[2] = new Vector2(offsetInUV, 1f);
        uvs[3] = new Vector2(1f, 1f);
        uvs[4] = new Vector2(0f, 0f);
        uvs[5] = new Vector2(0f, 1f);

        uvs[6] = new Vector2(0f, 0f);
        uvs[7] = new Vector2(1f, 1f);
        uvs[8] = new Vector2(1f, 0f);
        uvs[9] = new Vector2(offsetInUV, 0f);
        uvs[10] = new Vector2(1f, 0f);
        uvs[11] = new Vector2(1f, 0f);
        uvs[12] = new Vector2(1f, 1f);
        uvs[13] = new Vector2(offsetInUV, 1f);

        uvs[14] = new Vector2(offsetInUV, 1f);
        uvs[15] = new Vector2(1f, 1f);
        uvs[16] = new Vector2(1f, 0f);
        uvs[17] = new Vector2(1f, 0f);
        uvs[18] = new Vector2(offsetInUV, 0f);
        uvs[19] = new Vector2(1f, 0f);
        uvs[20] = new Vector2(1f, 1f);
        uvs[21] = new Vector2(0f, 0f);

        uvs[22] = new Vector2(0f, 1f);
        uvs[23] = new Vector2(0f, 0f);
        uvs[24] = new Vector2(1f, 1f);
        uvs[25] = new Vector2(offsetInUV, 1f);
        uvs[26] = new Vector2(1f, 1f);
        uvs[27] = new Vector2(0f, 1f);

        uvs[28] = new Vector2(1f, 0f);
        uvs[29] = new Vector2(offsetInUV, 1f - offsetInUV);
        uvs[30] = new Vector2(1f, 1f - offsetInUV);
        uvs[31] = new Vector2(offsetInUV, 0f);

        uvs[32] = new Vector2(offsetInUV, 0f);
        uvs[33] = new Vector2(offsetInUV, 0f);
        uvs[34] = new Vector2(1f, 0f);
        uvs[35] = new Vector2(1f, 0f);

        // The first call creates the Mesh; later calls clear the same Mesh before the new arrays
        // are assigned.
        if (mesh == null) {
            mesh = new Mesh();
        } else {
            mesh.Clear();
        }

        mesh.vertices = verts;
        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.triangles = tris;
        mesh.normals = normals;
        mesh.uv = uvs;

        // Requires a MeshFilter on this GameObject; the filter is looked up again on every call.
        filter = GetComponent<MeshFilter>();
        filter.mesh = mesh;
    }

    private void Update()
    {
    }
}
