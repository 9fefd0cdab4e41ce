/*
 * Reshapes a planet's sphere mesh at generation time and dents it later when craters form.
 * ConfigurePlanetTerrain picks a terrain style and scatters trigger capsules carrying Deformer
 * components over the surface. It welds vertices at one position into SharedVertices groups, then
 * lifts or sinks each group inside a capsule's bounds according to that deformer's terrain type.
 * Work is spread over frames by yielding after fixed budgets, so it must run as a coroutine.
 * Afterwards the mesh collider is refreshed and volcanoes are dropped onto it; FormCrater later
 * pushes vertices away from impact points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainDeformation : MonoBehaviour
{
    /// <summary>
    /// Holds every mesh index whose vertex SystemManager.CompareVector3 matches to one position, so
    /// a displacement moves all copies together and seams stay closed.
    /// </summary>
    public class SharedVertices
    {
        public Vector3 sharedPosition;
        public Vector3 dirToCenter;
        public List<int> indexes = new List<int>();
    }

    public enum TerrainStyle
    {
        Average,
        Mountainous,
        Oceanic,
        Desert,
        Volcanic,
        FreshWater
    }

    public Texture2D terrainMap;

    float threshold = .2f;
    float fringeThreshold = .1f;

    float seaLevel = .5f;

    public bool testOnStart;
    public Mesh origMesh;
    Mesh mesh;
    Mesh waterMesh;

    public TerrainStyle terrainStyle;

    Vector3 vector3one = Vector3.one;

    private void Start()
    {
        if (testOnStart)
        {
            Test();
        }
    }

    /// <summary>
    /// Restores the undeformed mesh, deletes Deformer children from an earlier run, and regenerates
    /// the terrain.
    /// </summary>
    void Test()
    {
        if (origMesh == null)
        {
            origMesh = GetComponent<MeshFilter>().sharedMesh;
        }
        GetComponent<MeshFilter>().mesh = origMesh;
        foreach(Deformer d in GetComponentsInChildren<Deformer>())
        {
            Destroy(d.gameObject);
        }
        StartCoroutine(ConfigurePlanetTerrain());
    }

    private void Update()
    {
      
    }

    public IEnumerator ConfigurePlanetTerrain()
    {
        yield return AddDeformation();
        yield return null;
    }

    IEnumerator AddDeformation()
    {

        // The starting planet and enemy homeworlds are Desert. Otherwise: above 0.75 Average
        // (25%), above 0.55 Oceanic (20%), above 0.35 Mountainous (20%), above 0.2 FreshWater
        // (15%), above 0.05 Desert (15%), else Volcanic (5%).
        if ((SystemManager.Instance.initPlanet != null && SystemManager.Instance.initPlanet == GetComponent<PlanetoidSetup>()) || GetComponent<EnemyHomeworld>() != null)
        {
            terrainStyle = TerrainStyle.Desert;
        }
        else
        {
            float terType = Random.value;

            if (terType > .75f)
                terrainStyle = TerrainStyle.Average;
            else if (terType > .55f)
                terrainStyle = TerrainStyle.Oceanic;
            else if (terType > .35f)
                terrainStyle = TerrainStyle.Mountainous;
            else if (terType > .2f)
                terrainStyle = TerrainStyle.FreshWater;
            else if (terType > .05f)
                terrainStyle = TerrainStyle.Desert;
            else terrainStyle = TerrainStyle.Volcanic;
        }

        // Int Range gives 20 to 29 deformers, scaled by planet scale over 22 and truncated: scale
        // 44 gives 40 to 58, scale 11 gives 10 to 14.
        int deformationCount = UnityEngine.Random.Range(20,30);
        float planetScaleModifier = transform.localScale.x / 22f;
        deformationCount = (int)(deformationCount * planetScaleModifier);
        
        GameObject[] deformationObjects = new GameObject[deformationCount];

        for (int i = 0; i < deformationCount; i++)
        {
            GameObject o = new GameObject("Deformer");
            deformationObjects[i] = o;
            // Each deformer sits at a random point on the sphere of the planet's radius with its
            // right axis pointing outward; terrainType is read only after Setup.
            o.transform.position = transform.position + UnityEngine.Random.onUnitSphere * (transform.localScale.x / 2f); 
            o.transform.right = (o.transform.position - transform.position);

            Deformer deformer = o.AddComponent<Deformer>();
            deformer.Setup(gameObject);

            CapsuleCollider col = o.AddComponent<CapsuleCollider>();
            col.isTrigger = true;
            // Capsule height is stretched by 0.5 to 3, while rivers get a fixed thin capsule of
            // height 3 and radius 0.4.
            col.height *= Random.Range(.5f, 3f);

            if (deformer.terrainType == Deformer.TerrainType.River)
            {
                col.height = 3;
                col.radius = .4f;
            }
        }

        yield return new WaitForEndOfFrame();

        // The loops yield after this many comparisons; quickLoad raises the budget to finish in
        // fewer frames.
        int checksPerFrame = 100000;

        if (SystemManager.quickLoad)
        {
            checksPerFrame = 300000;
        }
        int checksThisFrame = 0;

        mesh = GetComponent<MeshFilter>().mesh;

        Vector3[] vertices = mesh.vertices;

        // Prefilled with empty groups and reused as the list of distinct groups: only the first
        // sharedCount entries are real, and the Resize below drops the rest.
        SharedVertices[] sharedVertices = new SharedVertices[vertices.Length];
        for (int i = 0; i < sharedVertices.Length; i++)
            sharedVertices[i] = new SharedVertices();


        HashSet<SharedVertices> sharedHash = new HashSet<SharedVertices>();
        int sharedCount = 0;

        // Compares each vertex with every group found so far, which is quadratic in vertex count.
        // A new group is stored at sharedCount - 1, and the hash set keeps an existing group from
        // being written again.
        for (int i = 0; i < vertices.Length; i++)
        {
            SharedVertices sharedVertex = null;
            for (int j = 0; j < sharedCount; j++)
            {
                if (SystemManager.CompareVector3(sharedVertices[j].sharedPosition, vertices[i]))
                {
                    sharedVertex = sharedVertices[j];
                    
                    break;
                }

                checksThisFrame++;
                if (checksThisFrame > checksPerFrame)
                {
                    checksThisFrame = 0;
                    yield return null;
                }
            }
            
            if (sharedVertex == null)
            {
                sharedVertex = new SharedVertices();
                sharedVertex.sharedPosition = vertices[i];
                sharedCount++;
            }

            
            sharedVertex.indexes.Add(i);

            if (!sharedHash.Contains(sharedVertex))
            {
                sharedHash.Add(sharedVertex);
                sharedVertices[sharedCount - 1] = sharedVertex;
            }
        }

        System.Array.Resize(ref sharedVertices, sharedCount);
        
        List<GameObject> volcanoSpots = new List<GameObject>();

        int verticesPerFrame = 100;

        if (SystemManager.quickLoad)
        {
            verticesPerFrame = 5000;
        }
        int verticesThisFrame = 0;
        // Deformers apply in turn, so a group inside several capsules is displaced by each.
        foreach (GameObject deformObject in deformationObjects)
        {
            Deformer d = deformObject.GetComponent<Deformer>();
            float deformerScale = deformObject.transform.localScale.x;
            Vector3 deformerPos = deformObject.transform.position;
            Collider col = deformObject.GetComponent<Collider>();

            Vector3 maxSize = deformObject.transform.localScale;

            for (int i = 0; i < sharedVertices.Length; i++)
            {
                float randomModifier = Random.value;

                Vector3 sharedPos = sharedVertices[i].sharedPosition;
                sharedPos = transform.TransformPoint(sharedPos);

                // Collider.bounds is a world-axis-aligned box, so the affected region is
                // box-shaped rather than capsule-shaped.
                if (col.bounds.Contains(sharedPos))
                {
                    Vector3 dirToCenter = (transform.position - sharedPos).normalized;
                    float distFromCenter = Vector3.Distance(sharedPos, deformerPos);

                    float modifier = 0;
                    if (d.terrainType == Deformer.TerrainType.Water)
                    {
                        modifier = -.25f;
                    }
                    else if (d.terrainType == Deformer.TerrainType.Mountain)
                    {
                        modifier = .25f;
                    }
                    else if (d.terrainType == Deformer.TerrainType.SuperMountain)
                    {
                        modifier = .4f;
                    }
                    else if (d.terrainType == Deformer.TerrainType.Volcano)
                    {
                        modifier = .5f;
                        // Squaring the distance and clamping it to deformerScale makes the lift
                        // fall off fast; at distance 2 the value 4 is used.
                        distFromCenter *= distFromCenter;
                        distFromCenter = Mathf.Clamp(distFromCenter, 0, deformerScale);
                    }
                    else if (d.terrainType == Deformer.TerrainType.Hills)
                    {
                        modifier = Mathf.Lerp(.175f, .2f, randomModifier);
                    }
                    else if (d.terrainType == Deformer.TerrainType.Potholes)
                    {
                        modifier = Mathf.Lerp(-.2f, -.175f, randomModifier);
                    }

                    else if (d.terrainType == Deformer.TerrainType.Gully)
                    {
                        modifier = .2f;
                        // A fixed distance of 2 gives the same offset across the whole capsule.
                        distFromCenter = 2;
                    }

                    else if (d.terrainType == Deformer.TerrainType.River)
                    {
                        modifier = -.2f;
                    }

                    modifier *= planetScaleModifier;

                    // dirToCenter points inward, so positive modifiers raise the ground. A
                    // Mountain of scale 8 with a vertex 2 units away and planetScaleModifier 1
                    // moves out by (8 - 2) / 2 × 0.25 = 0.75.
                    sharedPos -= dirToCenter * ((deformObject.transform.localScale.x - distFromCenter) / 2 * modifier);
                    
                    verticesThisFrame++;
                    if (verticesThisFrame > verticesPerFrame)
                    {
                        verticesThisFrame = 0;
                        yield return null;
                    }
                    
                    sharedPos = transform.InverseTransformPoint(sharedPos);
                    // Writing the position to every index of the group keeps duplicate seam
                    // vertices together.
                    for (int j = 0; j < sharedVertices[i].indexes.Count; j++)
                    {
                        vertices[sharedVertices[i].indexes[j]] = sharedPos;
                    }
                }

                // The deformer's scale random-walks by up to 0.15 per group within 5 to 10 and is
                // applied at once, changing the bounds for later groups; maxSize keeps the largest
                // reached.
                deformerScale -= Random.Range(-.15f, .15f);
                deformerScale = Mathf.Clamp(deformerScale, 5, 10);

                var newScaleVector = vector3one * deformerScale;

                if (deformerScale > maxSize.x)
                {
                    maxSize = newScaleVector;
                }
                deformObject.transform.localScale = newScaleVector;
            }

            if (d.terrainType == Deformer.TerrainType.Volcano)
            {
                volcanoSpots.Add(deformObject);
            }

            if (d.terrainType == Deformer.TerrainType.Water || d.terrainType == Deformer.TerrainType.Potholes || d.terrainType == Deformer.TerrainType.River)
            {
                // Each Water, Potholes or River deformer adds one cloud to the planet.
                GetComponent<PlanetoidSetup>().cloudCount++;
            }

            deformObject.transform.localScale = maxSize;
            mesh.vertices = vertices;
        }


            foreach (GameObject o in deformationObjects)
        {
            o.transform.parent = transform;
        }

        // Normals and the collider are refreshed before PlaceVolcanos, whose raycasts must hit the
        // deformed surface.
        mesh.RecalculateNormals();

        GetComponent<MeshCollider>().sharedMesh = mesh;
        
        PlaceVolcanos(volcanoSpots.ToArray());

    }

    /// <summary>
    /// Orients each volcano outward and drops it by casting from 10 units above, down to 50 units,
    /// against the planet layer; with no hit it sits 1 unit above the spot.
    /// </summary>
    void PlaceVolcanos(GameObject[] volcanoSpots)
    {
        foreach (GameObject volcanoSpot in volcanoSpots)
        {
            GameObject newVolcano = Instantiate(PlanetGenerator.Instance.volcanoPrefab, volcanoSpot.transform.position, Quaternion.identity);
            newVolcano.transform.up = volcanoSpot.transform.position - transform.position;
            RaycastHit hit;
            if (Physics.Raycast(newVolcano.transform.position + newVolcano.transform.up * 10, -newVolcano.transform.up, out hit, 50, WalkControl.Instance.planetLayer))
            {
                newVolcano.transform.position = hit.point;
            }
            else
            {
                Debug.Log("Volcano dropper found nothing... defaulting position");
                newVolcano.transform.position = volcanoSpot.transform.position + newVolcano.transform.up *1f;
            }
            newVolcano.transform.parent = transform;
        }
    }

    /// <summary>
    /// Uses the nearest non-trigger Planet-tagged hit on a 50-unit ray toward the centre as the
    /// surface point; with no hit the given point stays. Enemy homeworlds are never cratered.
    /// </summary>
    public void FormCrater(Vector3 craterOrigin, float impactModifier = 1f)
    {
        if (GetComponent<EnemyHomeworld>())
            return;
        
        Vector3 newOrigin = craterOrigin;
        Vector3 fromCenter = newOrigin - transform.position;
        RaycastHit[] hits = Physics.RaycastAll(newOrigin, -fromCenter, 50f);
        float foundSurfaceDistance = 9999f;
        for (int i = 0; i < hits.Length; i++)
        {
            float distToHit = Vector3.Distance(hits[i].point, newOrigin);
            if (!hits[i].collider.isTrigger && distToHit < foundSurfaceDistance && hits[i].collider.tag == "Planet")
            {
                craterOrigin = hits[i].point;
                foundSurfaceDistance = distToHit;
            }
        }

        Vector3 visualOrigin = craterOrigin;

        // The deformation origin sits 1 unit outside the surface, while the crater prefab goes at
        // the surface point itself.
        craterOrigin += fromCenter.normalized;
        float craterSize = 5f * impactModifier;

        Collider[] cols = Physics.OverlapSphere(craterOrigin, craterSize);
        // With a Crater already within the radius the mesh is left alone, but a new crater object
        // is still spawned.
        bool craterNearby = false;
        foreach (Collider col in cols)
        {
            if (col.GetComponent<Crater>() != null)
            {
                craterNearby = true;
                break;
            }
        }

        bool noWater = false;

        if (!craterNearby)
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            MeshCollider mc = GetComponent<MeshCollider>();

            noWater = DeformCrater(mf, craterOrigin, craterSize, mc);
        }

        GameObject newCrater = Instantiate(PlanetGenerator.Instance.craterPrefab, visualOrigin, Quaternion.identity);
        newCrater.transform.parent = transform;
        newCrater.transform.up = newCrater.transform.position - transform.position;
        newCrater.transform.localScale *= impactModifier;

        if (noWater)
        {
            newCrater.GetComponent<Crater>().noWater = true;
        }
    }

    /// <summary>
    /// Pushes each vertex within size of origin directly away by (size - distance) / 2: with size
    /// 5, a vertex 1 unit away moves 2 units, one 5 away stays. Since origin lies just outside the
    /// surface, this sinks a bowl.
    /// </summary>
    bool DeformCrater(MeshFilter mf, Vector3 origin, float size, MeshCollider mc = null)
    {
        bool noWater = false;
  
        Mesh mesh = mf.mesh;
        Vector3[] vertices = mesh.vertices;
        
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = transform.TransformPoint(vertices[i]);

            float craterDist = Vector3.Distance(vertices[i], origin);
            if (craterDist < size)
            {
                Vector3 toCraterDir = (origin - vertices[i]).normalized;
                vertices[i] = vertices[i] - (toCraterDir * ((size - craterDist) / 2));
            }
            vertices[i] = transform.InverseTransformPoint(vertices[i]);
        }
        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        if (mc != null)
        {
            mc.sharedMesh = mesh;
        }
        return noWater;
    }

    /// <summary>
    /// A point counts as under water more than 0.5 units inside the nominal radius; for scale 22,
    /// closer than 10.5 to the centre.
    /// </summary>
    bool IsVertexUnderWater(Vector3 point)
    {
        float distToCenter = Vector3.Distance(point, transform.position);

        if (distToCenter < transform.localScale.x / 2 - .5f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Meshes made through MeshFilter.mesh are not freed with the GameObject, so they are destroyed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(mesh);

        if (waterMesh)
        {
            Destroy(waterMesh);
        }
    }


    
}
