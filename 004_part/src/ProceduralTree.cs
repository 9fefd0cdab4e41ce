/*
 * GenerateTree is the only entry point. If the MeshFilter is missing, it adds one together with a
 * MeshRenderer using FoliageGenerator's default material. It then builds leafCount ribbons of
 * leafSegments quads, duplicates them with reversed winding for the undersides, and assigns a new
 * Mesh to sharedMesh. Each call builds a fresh mesh.
 */
using UnityEngine;
using System.Collections.Generic;

// Builds a shrub mesh on its object: a ring of leaves rising from the base, each a double-sided ribbon that
// reaches out (flatness), narrows or widens to its tip (taper) and turns about itself (twisting).
public class ProceduralTree : MonoBehaviour
{
    public float FoliageBaseSize;
    public float FoliageLength;
    public float FoliageFlatness;
    public float TaperScale;
    public float Twisting;

    int leafCount = 7;
    int leafSegments = 5;

    public void GenerateTree()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = FoliageGenerator.Instance.defaultFaunaMaterial;
        }

        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        for (int leaf = 0; leaf < leafCount; leaf++)
        {
            // Leaves are spread evenly around the up axis; with 7 leaves, leaf 2 turns by about
            // 102.9 degrees.
            Quaternion turn = Quaternion.AngleAxis(360f * leaf / leafCount, Vector3.up);
            Vector3 outward = turn * Vector3.forward;
            Vector3 side = turn * Vector3.right;
            for (int s = 0; s <= leafSegments; s++)
            {
                float t = (float)s / leafSegments;
                // t runs from 0 to 1 along the leaf. Flatness splits the length between reach and
                // rise, and its t*t term bends the tip down. With length 1, flatness 0.5 and t 1,
                // the point sits 0.2*base+0.5 out and 0.35 up.
                Vector3 center = outward * (FoliageBaseSize * 0.2f + FoliageLength * FoliageFlatness * t)
                    + Vector3.up * FoliageLength * ((1f - FoliageFlatness) * t - FoliageFlatness * 0.3f * t * t);
                // Width starts at a quarter of the base size and is scaled by 1+TaperScale*t, kept
                // at 0 or above. A TaperScale of -1 ends in a point, and -2 reaches zero halfway.
                float width = FoliageBaseSize * 0.25f * Mathf.Max(0f, 1f + TaperScale * t);
                // The ribbon's edge turns about the outward axis by up to Twisting*20 degrees at
                // the tip.
                Vector3 edge = Quaternion.AngleAxis(Twisting * 20f * t, outward) * side * (width / 2f);
                vertices.Add(center - edge);
                vertices.Add(center + edge);
                if (s > 0)
                {
                    // v and v+1 are the previous pair of points and v+2, v+3 the new pair;
                    // together they make two triangles.
                    int v = vertices.Count - 4;
                    triangles.AddRange(new int[] { v, v + 2, v + 1, v + 1, v + 2, v + 3 });
                }
            }
        }

        // the leaves' undersides: the same points, facing the other way
        int frontCount = vertices.Count;
        int frontTriangles = triangles.Count;
        // The copy's indices are offset by frontCount, and each triangle's last two corners are
        // swapped to reverse its winding. Because the vertices are separate, RecalculateNormals
        // gives each side its own normals.
        vertices.AddRange(vertices.ToArray());
        for (int i = 0; i < frontTriangles; i += 3)
        {
            triangles.AddRange(new int[] { triangles[i] + frontCount, triangles[i + 2] + frontCount, triangles[i + 1] + frontCount });
        }

        Mesh mesh = new Mesh();
        mesh.name = "Shrub";
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        filter.sharedMesh = mesh;
    }
}
