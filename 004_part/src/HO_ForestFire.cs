/*
 * Sets fire to trees that enter this trigger and completes the opportunity once no burning trees
 * remain. Each spawned BurningTree holds a reference back here, and burningTreeCount goes up per
 * ignition and down per TreeRemoved call.
 */
using UnityEngine;

public class HO_ForestFire : HeroOpportunity {
    private int burningTreeCount = 0;
    public GameObject fireParticle;

    public override void TrySetup()
    {
        Debug.Log("Attempting to setup a forest fire");
        var forestBubble = transform.parent.FindChild("ForestBubble");
        if (forestBubble != null)
        {
            transform.position = forestBubble.position;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
    }

	protected override void OnTriggerEnter(Collider other)
    {
        // Base trigger handling runs only after at least one tree burns, so the first contact only
        // ignites.
        if(burningTreeCount > 0)
        {
            base.OnTriggerEnter(other);
        }

        // A tree qualifies only with a HingeJoint and no BurningTree child yet, so each tree is
        // counted once.
        if (other.GetComponent<Tree>() && other.GetComponent<HingeJoint>() && !other.GetComponentInChildren<BurningTree>())
        {
            burningTreeCount++;
            GameObject flameSprite = Instantiate(fireParticle) as GameObject;
            flameSprite.transform.parent = other.transform;
            flameSprite.GetComponent<BurningTree>().forestFire = this;
            SystemManager.ZeroOutTransform(flameSprite.transform);
            flameSprite.transform.localScale = flameSprite.transform.localScale * 4;
        }
    }

    public void TreeRemoved()
    {
        burningTreeCount--;
        // Example: two trees ignited, then two TreeRemoved calls bring the count to 0 and report
        // completion, unless no planet is landed on.
        if(burningTreeCount <= 0 && WalkControl.Instance.landedPlanet != null)
        {
            Completed();
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_ForestFireCleared);
        }
    }
}
