using System.Collections.Generic;
using UnityEngine;

// Holds the planets' vehicle meshes and builds each planet its own spaceship from random parts
public class SpaceshipGenerator : MonoBehaviour
{
    public static SpaceshipGenerator Instance;

    public Mesh[] tankTops;
    public Mesh[] tankBottoms;
    public Mesh[] towerMeshes;
    public Mesh[] droneMeshes;
    public Material defaultShipMaterial;

    public Mesh[] hulls;
    public Mesh[] wings;   // the right wing; the left one is its mirror
    public Mesh[] engines;

    private void Awake()
    {
        Instance = this;
    }

    // a new mesh on each call; its planet destroys it
    public Mesh GeneratedSpaceShip()
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        Mesh wing = wings[Random.Range(0, wings.Length)];
        AddPart(hulls[Random.Range(0, hulls.Length)], false, vertices, triangles);
        AddPart(wing, false, vertices, triangles);
        AddPart(wing, true, vertices, triangles);
        AddPart(engines[Random.Range(0, engines.Length)], false, vertices, triangles);

        Mesh ship = new Mesh();
        ship.name = "GeneratedSpaceShip";
        ship.vertices = vertices.ToArray();
        ship.triangles = triangles.ToArray();
        ship.RecalculateNormals();
        ship.RecalculateBounds();
        return ship;
    }

    static void AddPart(Mesh part, bool mirror, List<Vector3> vertices, List<int> triangles)
    {
        int offset = vertices.Count;
        Vector3 flip = mirror ? new Vector3(-1f, 1f, 1f) : Vector3.one;
        foreach (Vector3 v in part.vertices)
        {
            vertices.Add(Vector3.Scale(v, flip));
        }
        int[] partTriangles = part.triangles;
        for (int i = 0; i < partTriangles.Length; i += 3)
        {
            // a mirrored part keeps its faces outward by reversing their winding
            triangles.Add(offset + partTriangles[i]);
            triangles.Add(offset + partTriangles[mirror ? i + 2 : i + 1]);
            triangles.Add(offset + partTriangles[mirror ? i + 1 : i + 2]);
        }
    }
}
