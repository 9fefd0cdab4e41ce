/*
 * Sets up and runs a boulder-pile hero opportunity. TrySetup draws random planet points, up to 51,
 * until one passes the radius-2 check. It then stands the pile there and gives every child mesh
 * the planet's crystal material and gravity center, or destroys the pile if no point fits. The
 * first player collision starts BreakUp, which removes the core collider and frees all child
 * rigidbodies. After a second it completes the opportunity and records a milestone if the player
 * is landed, no dialog is pending and no conflict is active.
 */
using UnityEngine;
using System.Collections;

public class HO_BoulderPile : HeroOpportunity {

    private bool tumbled;
    private int spawnCheckLimit = 50;

    public override void TrySetup()
    {
        Debug.Log("Attempting to setup a boulder pile");

        //position and rotate outside of any enclosures
        PlanetoidSetup p = GetComponentInParent<PlanetoidSetup>();
        Vector3 spawnPoint = p.SpawnPoint();
        int spawnChecks = 0;
        while (!p.CheckSpawnPointAvailability(spawnPoint, false, false, false, 2) && spawnChecks < spawnCheckLimit)
        {
            spawnPoint = p.SpawnPoint();
            spawnChecks++;
        }

        if(p.CheckSpawnPointAvailability(spawnPoint, false, false, false, 2))
        {
            transform.position = spawnPoint;
            transform.up = spawnPoint - p.transform.position;

            //update material
            foreach(MeshRenderer m in GetComponentsInChildren<MeshRenderer>())
            {
                m.sharedMaterial = p.localCrystalMaterial;
                // Every child with a MeshRenderer must also carry a BoulderBall, or this line
                // throws.
                m.GetComponent<BoulderBall>().gravCenter = p.transform.position;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
    }

    void OnCollisionEnter(Collision collision)
    {
        // tumbled lets only the first player contact start the break-up.
        if (!tumbled && collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            tumbled = true;
            StartCoroutine(BreakUp());
        }
    }

    IEnumerator BreakUp()
    {
        //destroy core
        Destroy(centerCollider);

        //release all rigidbodies
        foreach (Rigidbody r in GetComponentsInChildren<Rigidbody>())
        {
            r.isKinematic = false;
        }

        //wait a bit
        yield return new WaitForSeconds(1f);
        // If any condition fails at this moment, the pile stays scattered but the opportunity is
        // never completed, since tumbled blocks another attempt.
        if (WalkControl.Instance.landedPlanet != null && !RobotThoughts.waitForDialog && !ConflictManager.Instance.conflictActive)
        {
            Completed();
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_RockPileCleared);
        }
    }
    /// <summary>
    /// BreakUp destroys only this collider component; the pile object stays.
    /// </summary>
    public Collider centerCollider;
}
