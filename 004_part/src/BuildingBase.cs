/*
 * ConstructBuilding stacks random base, middle and topper prefabs from the active BuildingManager
 * set into a building. SystemManager.BakedMesh then bakes them into a dummy object with a
 * BoxCollider and BuildingDummy, and the whole is scaled to 0.75. WakeupBuilding activates the
 * children and frees their rigidbodies. DestroyBuilding, guarded by isWrecked, runs
 * DestructionSequence, which hides each BuildingPart with an explosion, reports to the parent
 * PlanetoidSetup and removes the building. OnDestroy frees the baked mesh.
 */
using UnityEngine;
using System.Collections;

public class BuildingBase : MonoBehaviour
{
    public int buildingHeight = 6;
    public Color buildingColour;
    public Color buildingHighlight;
    public Texture2D texture;

    public bool isWrecked = false;
    public bool canExplode = false;
    bool isEvacuated = false;

    public Material buildingMaterial;

    public GameObject dummy;

    Rigidbody baseBody;

    public void DestroyBuilding()
    {
        if (!isWrecked)
        {
            StartCoroutine(DestructionSequence());
            isWrecked = true;
        }
    }

    void HandleOnQuarterNote()
    {
        canExplode = true;
    }

    void Evacuate()
    {
        // The integer Random.Range excludes its upper bound, so this spawns 1 or 2 humans.
        // Parenting them to the building's parent keeps them alive when the building is destroyed.
        int numHumans = Random.Range(1, 3);

        for (int i = 0; i < numHumans; i++)
        {
            GameObject human = GameObject.Instantiate(PlanetGenerator.Instance.humanPrefab, transform.position, transform.rotation);
            human.transform.parent = transform.parent;
        }
    }

    /// <summary>
    /// The default pushDir is zero, which frees the rigidbodies without pushing them.
    /// </summary>
    public void WakeupBuilding(Vector3 pushDir = new Vector3())
    {
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(true);
        }

        foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
        {
            r.isKinematic = false;
            r.AddForce(pushDir, ForceMode.Impulse);
        }
    }

    IEnumerator DestructionSequence()
    {
        BuildingPart[] pieces = GetComponentsInChildren<BuildingPart>();

        foreach (BuildingPart b in pieces)
        {
            ParticleManager.Instance.PlayBuildingExplosion(b.transform);
            AudioManager.Instance.smallExplosion.Play(transform.position);
            b.GetComponent<MeshRenderer>().enabled = false;
            // Each part waits 0.1 to 0.125 s, so a building of height 6 (8 parts) collapses in
            // about 0.8 to 1 s.
            yield return new WaitForSeconds(Random.Range(0.1f, 0.125f));
        }

        GetComponentInParent<PlanetoidSetup>().BuildingDestroyed();

        Destroy(gameObject);
    }


    public Quaternion RandomBuildingPartRotation()
    {
        // Quadrant 0 returns identity. Quadrant 4, reached only when Random.value is exactly 1,
        // also falls through to identity.
        int quadrant = (int)(Random.value * 4);

        if (quadrant == 1)
        {
            return Quaternion.Euler(0, 90, 0);
        }
        else if (quadrant == 2)
        {
            return Quaternion.Euler(0, 180, 0);
        }
        else if (quadrant == 3)
        {
            return Quaternion.Euler(0, -90, 0);
        }

        return Quaternion.identity;
    }

    Mesh mesh;

    public void ConstructBuilding()
    {
        float combinedDist = 0;

        float rangeMod = Random.value;

        // The change is -1, 0 or +1, clamped to 1..12, so 6 becomes 5, 6 or 7. Because the field
        // itself changes, each rebuild drifts from the last height.
        buildingHeight += Random.Range(-1, 2);
        buildingHeight = Mathf.Clamp(buildingHeight, 1, 12);

        // activeBuildingIndex must be a valid index into buildingParts.
        BuildingManager.BuildingParts type = BuildingManager.Instance.buildingParts[BuildingManager.Instance.activeBuildingIndex];

        // Clears the previous build's pieces when the building is reconstructed.
        foreach (Transform t in transform)
        {
            Destroy(t.gameObject);
        }

        combinedDist = 0;

        //Base:
        GameObject buildingBase = GameObject.Instantiate(type.buildingBases[Random.Range(0, type.buildingBases.Count)]);
        MeshRenderer mr = buildingBase.GetComponent<MeshRenderer>();
        mr.sharedMaterial = buildingMaterial;
        mr.enabled = true;

        buildingBase.transform.parent = transform;
        buildingBase.transform.rotation = RandomBuildingPartRotation();
        buildingBase.transform.localPosition = Vector3.zero;

        baseBody = buildingBase.GetComponent<Rigidbody>();

        // extents.y × 2 is the piece's full world-space height; combinedDist adds these up so each
        // next piece sits on top of the last.
        combinedDist += mr.bounds.extents.y * 2;

        buildingBase.GetComponent<BuildingPart>().floorIndex = 0;

        for (int i = 0; i < buildingHeight; i++)
        {
            GameObject buildingSeg = GameObject.Instantiate(type.buildingMiddles[Random.Range(0, type.buildingMiddles.Count)]);
            MeshRenderer mr1 = buildingSeg.GetComponent<MeshRenderer>();
            mr1.sharedMaterial = buildingMaterial;
            mr1.enabled = true;

            buildingSeg.transform.parent = transform;
            buildingSeg.transform.rotation = RandomBuildingPartRotation();
            buildingSeg.transform.localPosition = Vector3.zero + Vector3.up * combinedDist;

            combinedDist += mr1.bounds.extents.y * 2;

            buildingSeg.GetComponent<BuildingPart>().floorIndex = 1 + i;
        }

        //Top:
        GameObject buildingTop = GameObject.Instantiate(type.buildingToppers[Random.Range(0, type.buildingToppers.Count)]);
        MeshRenderer mr2 = buildingTop.GetComponent<MeshRenderer>();
        mr2.sharedMaterial = buildingMaterial;
        mr2.enabled = true;

        buildingTop.transform.parent = transform;
        buildingTop.transform.rotation = RandomBuildingPartRotation();
        buildingTop.transform.localPosition = Vector3.zero + Vector3.up * combinedDist;

        combinedDist += mr2.bounds.extents.y * 2;

        // Floor indices run 0 for the base, 1..buildingHeight for the middles, and buildingHeight
        // again for the topper. BuildingPart scales its bounce by these indices.
        buildingTop.GetComponent<BuildingPart>().floorIndex = buildingHeight;



        dummy = SystemManager.BakedMesh(gameObject, true, false);
        // The baked mesh is kept so OnDestroy can release it with the building.
        mesh = dummy.GetComponent<MeshFilter>().mesh;
        dummy.transform.parent = transform;
        dummy.transform.localPosition = Vector3.zero;
        dummy.transform.localRotation = Quaternion.identity;

        dummy.AddComponent<BoxCollider>();
        dummy.AddComponent<BuildingDummy>();

        transform.localScale = Vector3.one * 0.75f;
    }

    void OnDestroy()
    {
        Destroy(mesh);
    }
}
