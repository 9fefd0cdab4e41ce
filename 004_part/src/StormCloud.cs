/*
 * Drives a hazard cloud that drains the player's fuel while the player stays inside its trigger.
 * Trigger enter and exit toggle a leeching flag. Each frame, Update acts on that flag by pulling
 * fuel and aiming the lightning arc at the player, and it clears the warning state once leeching
 * stops. Two coroutines started in Start flicker the cloud light and redraw the arc while the
 * object is active. The cloud destroys itself when far from the player and shrinks away when the
 * player lands or warps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StormCloud : MonoBehaviour
{
    public Transform arc;
    private LineRenderer arcLine;

    public static int zapsSinceWarning = 0;

    private float destroyDistance = 300.0f;
    public ParticleSystem cloudParticles;

    private Light light;
    private Transform player;
    private bool warning = false;
    private Vector3 targetPos;
    bool leeching = false;
    private float warningTimer = 1.0f;
    private int zapsPerWarning = 5;
    IEnumerator Start()
    {
        arcLine = arc.GetComponent<LineRenderer>();

        targetPos = transform.position;
        player = WalkControl.Instance.hips.transform;
        light = GetComponentInChildren<Light>();
        Renderer cloudRenderer = cloudParticles.GetComponent<Renderer>();
        // The colour is set on the shared material, so every renderer using that material takes
        // the system colour, not just this cloud.
        cloudRenderer.sharedMaterial.SetColor("_Color", SystemManager.Instance.systemColour);
        cloudRenderer.sharedMaterial.SetColor("_Color1", SystemManager.Instance.systemColour);
        cloudRenderer.sharedMaterial.SetColor("_Color2", SystemManager.Instance.systemColour);
        StartCoroutine(LightningWiggle());

        while (this.gameObject.activeSelf)
        {
            light.intensity = Random.Range(1.0f, 8.0f);
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
        }
    }

    MHandle arcLoop;

    private void Update()
    {
        // Beyond 300 units from the player's hips, the cloud is destroyed outright.
        float distance = (Vector3.Distance(transform.position,player.position));
        if( distance > destroyDistance)
        {
            Destroy(this.gameObject);
        }

        // This check runs every frame, so ShrinkAndDestroy is called again on each frame the
        // condition holds.
        if (WalkControl.Instance.landedPlanet != null || SystemManager.isWarping)
        {
            GetComponent<ScaleTransition>().ShrinkAndDestroy();
        }

       
        if (leeching)
        {
            targetPos = player.position;
            
            // LeechFuel is called once per frame for as long as the player is inside the trigger.
            ResourceManager.Instance.LeechFuel();
        }
        else
        {
            // warning stays set after the player leaves until this branch runs, and clearing it
            // here is what lets OnTriggerEnter accept the player again.
            if (warning)
            {
                warning = false;
                WalkControl.Instance.SetVibration(0.0f, 0.0f);
                targetPos = transform.position;
            }
        }
    }

    IEnumerator LightningWiggle()
    {
        while (this.gameObject.activeSelf)
        {
            arcLine.SetPosition(0, transform.position);
            // The two middle points sit 40% and 70% along the line and are pushed exactly 2 units
            // in a random direction, since Random.onUnitSphere has length 1.
            arcLine.SetPosition(1, Vector3.Lerp(transform.position, targetPos, 0.4f) + Random.onUnitSphere * 2);
            arcLine.SetPosition(2, Vector3.Lerp(transform.position, targetPos, 0.7f) + Random.onUnitSphere * 2);
            arcLine.SetPosition(3, targetPos);

            yield return new WaitForSeconds(0.075f);
        }
    }

    
    private void OnTriggerEnter(Collider other)
    {        
        // Entry is ignored while the previous warning is still waiting to be cleared by Update.
        if (warning) { return; }

        if (other.isTrigger && other.GetComponentInParent<WalkControl>() && !leeching)
        {
            WalkControl.Instance.SetVibration(0.2f, 0.2f);

            warning = true;
            leeching = true;
            Debug.Log("Storm cloud leeching fuel from " + ResourceManager.Instance.GetFuelLevel());
            if(arcLoop == null)
            {
                // The loop is started only when no handle is held, is attached to the hips, and
                // has its handle kept so OnTriggerExit can stop it.
                arcLoop = AudioManager.Instance.spaceStormLoop.Play(WalkControl.Instance.hips.transform,loops:-1);
            }
        } 
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.isTrigger && other.GetComponentInParent<WalkControl>())
        {
            leeching = false;
            if(arcLoop != null)
            {
                Debug.Log("Storm cloud let go, fuel left " + ResourceManager.Instance.GetFuelLevel());
                arcLoop.Stop();
                arcLoop = null;
            }
        }
    }
}
