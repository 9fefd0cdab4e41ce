/*
 * Builds randomized crystal meshes from a set of base meshes. GetNewCrystalType picks a shape
 * style, a base mesh and a height factor, and it must run before GenerateCrystal. GenerateCrystal
 * copies that base mesh and welds vertices that share a position into groups. It then moves the
 * groups above the generator's height according to the style and returns the deformed copy with
 * recalculated normals. Awake sets the static Instance so other code can reach this generator.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CrystalGenerator : MonoBehaviour {
    public enum CrystalType {
        Sharp,
        Explosive,
        Extended,
        Pillar,
        Smoother,
        Cup,
        Plateau
    }

    public static CrystalGenerator Instance;

    public Mesh[] crystalBases;
    public GameObject generatedCrystal;
    public Material defaultCrystalMaterial;
    public CrystalType currentType;
    private Mesh currentCrystalMesh;
    /// <summary>
    /// Height factor used by Pillar, Smoother, Extended and Plateau; each GetNewCrystalType call
    /// redraws it in the range 0.5 to 2.
    /// </summary>
    private float globalHeight = 0.5f;

    void Awake() {
        Instance = this;
    }

    void Update() {
    }

    public CrystalType GetNewCrystalType() {
        globalHeight = Random.Range(0.5f, 2);
        // The integer Random.Range excludes its upper bound, so with seven enum values this picks
        // 0 to 6 and every type is equally likely.
        var newCrystalType = (CrystalType)Random.Range(0, System.Enum.GetValues(typeof(CrystalType)).Length);
        currentCrystalMesh = crystalBases[Random.Range(0, crystalBases.Length)];
        currentType = newCrystalType;

        return newCrystalType;
    }

    public Mesh GenerateCrystal() {

        // A previous crystal object is destroyed only while it has no parent; one that has been
        // parented is left in place and only the reference is replaced.
        if (generatedCrystal != null && generatedCrystal.transform.parent == null) {
            Destroy(generatedCrystal);
            generatedCrystal = null;
        }

        generatedCrystal = new GameObject("Crystal");
        generatedCrystal.AddComponent<MeshFilter>().mesh = currentCrystalMesh;
        generatedCrystal.AddComponent<MeshRenderer>().material = defaultCrystalMaterial;
        // Reading MeshFilter.mesh returns an instance copy of the assigned base mesh, so the
        // deformation below leaves the mesh in crystalBases unchanged.
        var mesh = generatedCrystal.GetComponent<MeshFilter>().mesh;
        var vertices = mesh.vertices;

        // The slots are prefilled so the array can hold the worst case of one group per vertex;
        // real groups overwrite the slots from index 0 up, and Resize later cuts off the unused
        // tail.
        var sharedVertices = new TerrainDeformation.SharedVertices[vertices.Length];
        for (var i = 0; i < sharedVertices.Length; i++)
            sharedVertices[i] = new TerrainDeformation.SharedVertices();

        var sharedHash = new HashSet<TerrainDeformation.SharedVertices>();
        var sharedVertexCount = 0;

        // Each vertex is matched by a linear search over the groups found so far, so the cost
        // grows with the square of the vertex count. A new group takes the next slot, and the hash
        // set ensures each group is written into the array only once. Example: vertices A, B, A
        // give two groups, the first holding indexes 0 and 2.
        for (var i = 0; i < vertices.Length; i++) {
            TerrainDeformation.SharedVertices sharedVertex = null;
            for (var n = 0; n < sharedVertexCount; n++)
                if (SystemManager.CompareVector3(sharedVertices[n].sharedPosition, vertices[i])) {
                    sharedVertex = sharedVertices[n];
                    break;
                }

            if (sharedVertex == null) {
                sharedVertex = new TerrainDeformation.SharedVertices();
                sharedVertex.sharedPosition = vertices[i];
                sharedVertexCount++;
            }

            sharedVertex.indexes.Add(i);
            if (sharedHash.Contains(sharedVertex) == false) {
                sharedHash.Add(sharedVertex);
                sharedVertices[sharedVertexCount - 1] = sharedVertex;
            }
        }

        System.Array.Resize(ref sharedVertices, sharedVertexCount);

        for (int i = 0; i < sharedVertices.Length; i++) {
            // Only groups whose y is above the generator's y move; the others keep their position
            // but are still written back below.
            if (sharedVertices[i].sharedPosition.y > transform.position.y) {
                var newHeight = sharedVertices[i].sharedPosition;

                // Sharp lifts by a random 0.1 to 1 divided by the horizontal distance from the
                // generator plus 0.5: at distance 0.5 a draw of 0.6 lifts the vertex 0.6, and at
                // distance 1.5 it lifts only 0.3.
                if (currentType == CrystalType.Sharp) {
                    newHeight = sharedVertices[i].sharedPosition + Vector3.up * Random.Range(0.1f, 1f) / (Vector2.Distance(new Vector2(sharedVertices[i].sharedPosition.x, sharedVertices[i].sharedPosition.z), new Vector2(transform.position.x, transform.position.z)) + 0.5f);
                }

                // Explosive uses the same falloff but pushes along the direction from the mesh
                // origin instead of straight up.
                if (currentType == CrystalType.Explosive) {
                    var normal = (sharedVertices[i].sharedPosition - Vector3.zero).normalized;
                    newHeight = sharedVertices[i].sharedPosition + normal * Random.Range(0.1f, 1f) / (Vector2.Distance(new Vector2(sharedVertices[i].sharedPosition.x, sharedVertices[i].sharedPosition.z), new Vector2(transform.position.x, transform.position.z)) + 0.5f);
                }

                // Pillar moves every raised vertex to the same height, 1 + globalHeight (2.5 when
                // globalHeight is 1.5), which gives a flat top.
                if (currentType == CrystalType.Pillar) {
                    var adjustedHeight = 1 + globalHeight - sharedVertices[i].sharedPosition.y;
                    newHeight = sharedVertices[i].sharedPosition + Vector3.up * adjustedHeight;
                }

                // Smoother aims for height 1 plus a jitter of up to 20% of globalHeight either
                // way, but divides the move by distance plus 1, so vertices far from the centre
                // move less toward that height.
                if (currentType == CrystalType.Smoother) {
                    var adjustedHeight = 1 + (globalHeight * Random.Range(-0.2f, 0.2f)) - sharedVertices[i].sharedPosition.y;
                    newHeight = sharedVertices[i].sharedPosition + Vector3.up * adjustedHeight / (Vector2.Distance(new Vector2(sharedVertices[i].sharedPosition.x, sharedVertices[i].sharedPosition.z), new Vector2(transform.position.x, transform.position.z)) + 1f);
                }

                // Extended lifts every raised vertex by globalHeight.
                if (currentType == CrystalType.Extended) {
                    newHeight = sharedVertices[i].sharedPosition + Vector3.up * globalHeight;
                }

                // Cup lift grows with distance: a random 0.5 to 0.6 times three times the
                // horizontal distance. At distance 1 a draw of 0.5 lifts the vertex 1.5, while the
                // centre barely moves.
                if (currentType == CrystalType.Cup) {
                    newHeight = sharedVertices[i].sharedPosition + Vector3.up * Random.Range(0.5f, 0.6f) * (Vector2.Distance(new Vector2(sharedVertices[i].sharedPosition.x, sharedVertices[i].sharedPosition.z), new Vector2(transform.position.x, transform.position.z)) * 3);
                }

                // Plateau lifts by one unit. Vertices above globalHeight - 1 also get a push along
                // their origin direction, which shrinks as globalHeight plus distance grows.
                if (currentType == CrystalType.Plateau) {
                    var normal = (sharedVertices[i].sharedPosition - Vector3.zero).normalized;
                    if (sharedVertices[i].sharedPosition.y > globalHeight - 1)
                        newHeight = sharedVertices[i].sharedPosition + Vector3.up + (normal / (globalHeight + Vector2.Distance(new Vector2(sharedVertices[i].sharedPosition.x, sharedVertices[i].sharedPosition.z), new Vector2(transform.position.x, transform.position.z))));
                    else
                        newHeight = sharedVertices[i].sharedPosition + Vector3.up;
                }

                sharedVertices[i].sharedPosition = newHeight;
            }

            // Every original index in the group receives the group's position, so duplicated
            // vertices along seams stay together.
            foreach (var vertexIndex in sharedVertices[i].indexes) {
                vertices[vertexIndex] = sharedVertices[i].sharedPosition;
            }
        }

        // ToArray copies the array before it is assigned back, and normals are then recomputed for
        // the moved positions.
        mesh.vertices = vertices.ToArray();
        mesh.RecalculateNormals();

        // Only the temporary GameObject is destroyed; the caller receives the deformed mesh and
        // keeps it.
        Destroy(generatedCrystal);

        return mesh;
    }



}
