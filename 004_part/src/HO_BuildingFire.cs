/*
 * Turns a building under the same parent into a burning building, and reports the opportunity
 * complete when this component is destroyed. TrySetup must run first: it moves this object under
 * the building, and LightFires then finds the building's parts through that new parent.
 */
using UnityEngine;

public class HO_BuildingFire : HeroOpportunity {
    public GameObject flameParticles;

    private BuildingBase building;
    
    public override void TrySetup()
    {
        building = transform.parent.GetComponentInChildren<BuildingBase>();
        if(building != null)
        {
            transform.position = building.transform.position;
            transform.up = building.transform.up;
            // Reparenting has to happen before LightFires, because LightFires searches
            // transform.parent for the parts.
            transform.parent = building.transform;
            LightFires();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    void LightFires()
    {
        // Passing true includes inactive parts. They are made kinematic so physics doesn't move
        // them, then switched on.
        foreach(var buildingPart in transform.parent.GetComponentsInChildren<BuildingPart>(true))
        {
            GameObject flames = Instantiate(flameParticles) as GameObject;

            Bounds bounds = buildingPart.GetComponent<MeshRenderer>().bounds;
            flames.transform.position = bounds.center + bounds.extents.x * buildingPart.transform.right;
            flames.transform.up = transform.up;
            flames.transform.parent = buildingPart.transform;
            buildingPart.GetComponent<Rigidbody>().isKinematic = true;
            buildingPart.gameObject.SetActive(true);
        }
        building.dummy.SetActive(false);
    }

	protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        building.DestroyBuilding();
        // Removing only this component still triggers OnDestroy, which reports completion.
        Destroy(this);
    }

    void OnDestroy()
    {
        if(WalkControl.Instance.landedPlanet != null && introPlayed)
        {
            Completed();
        }
    }
}
