/*
 * Makes procedural shrubs through a singleton set in Awake. RandomShrubProperties draws each shape
 * value from its min–max range. NewShrub builds a "Tree" root with a "TreeMesh" child holding a
 * ProceduralTree, copies the values in, generates the mesh and shrinks the child. Callers receive
 * the root, so they can place it without touching the mesh's scale.
 */
using UnityEngine;

public class FoliageGenerator : MonoBehaviour {
    public static FoliageGenerator Instance;

    public class ShrubProperties
    {
        public float foliageBaseSize;
        public float foliageLength;
        public float foliageFlatness;        
        public float taperScale;
        public float twisting;
    }

    public Material defaultFaunaMaterial;

    float taperScaleMin = -1f;
    float taperScaleMax = 1f;
    float foliageFlatnessMin = 0.1f;
    float foliageFlatnessMax = 1f;
    float foliageBaseSizeMin = 5f;
    float foliageBaseSizeMax = 25f;
    float foliageLengthMin = 3f;
    float foliageLengthMax = 20f;
    /// <summary>
    /// Although written as integers, these are floats, so Random.Range yields any value from 2 to
    /// 10, not just whole numbers.
    /// </summary>
    float twistingMin = 2;
    float twistingMax = 10;

    void Awake()
    {
        Instance = this;
    }
	
	// Update is called once per frame
	void Update () {
	
	}



    public ShrubProperties RandomShrubProperties()
    {
        ShrubProperties s = new ShrubProperties();
        s.foliageBaseSize = Random.Range(foliageBaseSizeMin, foliageBaseSizeMax);
        s.foliageLength = Random.Range(foliageLengthMin, foliageLengthMax);
        s.foliageFlatness = Random.Range(foliageFlatnessMin, foliageFlatnessMax);
        s.taperScale = Random.Range(taperScaleMin, taperScaleMax);
        s.twisting = Random.Range(twistingMin, twistingMax);

        return s;
    }

    public GameObject NewShrub(ShrubProperties p)
    {
        // Each call creates new GameObjects.
        GameObject generator = new GameObject("Tree");
        GameObject treeMesh = new GameObject("TreeMesh");
        treeMesh.transform.parent = generator.transform;
        ProceduralTree tree = treeMesh.AddComponent<ProceduralTree>();

        tree.FoliageBaseSize = p.foliageBaseSize;
        tree.FoliageLength = p.foliageLength;
        tree.FoliageFlatness = p.foliageFlatness;
        tree.TaperScale = p.taperScale;
        tree.Twisting = p.twisting;

        tree.GenerateTree();
        // A new GameObject starts at scale 1, so the mesh ends at 0.03 of its generated size.
        treeMesh.transform.localScale *= 0.03f;

        return generator;
    }
}
