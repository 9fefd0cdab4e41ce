/*
 * Marks a buried robot part on a planet. A shockwave that does not form a crater uncovers it and
 * awards a new part from the collection, which plays a short reveal animation. A crater-forming
 * shockwave destroys the marker instead. A looping sound plays while the marker is enabled, and
 * the first player visit triggers a one-time robot comment that is stored in the save.
 */
using UnityEngine;
using System.Collections;

public class PartLocator : MonoBehaviour
{
    RobotPart part;
    /// <summary>
    /// Guards against a second shockwave awarding another part.
    /// </summary>
    bool uncovered = false;
    /// <summary>
    /// Handle of the positional loop sound; set to null once stopped so it is never stopped twice.
    /// </summary>
    MHandle sfxLoop;
    GameObject newPartDisplay;
    GameObject revealParticles;
    /// <summary>
    /// A crater-forming shockwave removes the marker without awarding anything; any other kind
    /// uncovers it once.
    /// </summary>
    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        if (!shockwaveType.formsCrater) 
        {
            if (!uncovered)
            {
                UncoverNewPart ();
            }
        } else {
            Destroy (gameObject);
        }
    }
    void OnEnable()
    {
        sfxLoop = AudioManager.Instance.partLocatorLoop.Play (transform.position, -1, dopplerScale:1,reverb:0f);
    }
    void OnDisable()
    {
        if (sfxLoop != null) {
            sfxLoop.Stop ();
            sfxLoop = null;
        }
    }
    void UncoverNewPart()
    {
        uncovered = true;
        // Hides the first child, the marker's visible cover, before the award.
        transform.GetChild (0).gameObject.SetActive (false);

        // With a null result there is no sound and no reveal, and the marker stays but cannot be
        // uncovered again.
        part = CollectionManager.Instance.AwardNewPart ();
        if (part != null) {
            AudioManager.Instance.newPart.Play2D ();
            StartCoroutine (RevealNewPart ());
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer ("Player")) {
            if (WalkControl.Instance.readyToWalk) {
                // The comment plays only once per save, and only when the player can walk and no
                // dialog is queued, so an entry while busy leaves the flag unset for a later
                // visit.
                if (!SaveGameManager.Instance.GetSaveDataBool (SaveGameManager.SaveData.PartLocatorFound)) {
                    if (WalkControl.Instance.readyToWalk && !RobotThoughts.waitForDialog) {
                        RobotThoughts.Instance.PlayPartLocatorThoughts ();
                        SaveGameManager.Instance.SetSaveDataBool (SaveGameManager.SaveData.PartLocatorFound, true);
                    }
                }
            }
        }        
    }
    /// <summary>
    /// The reveal objects are not children of this object, so they are destroyed here if it goes
    /// first.
    /// </summary>
    void OnDestroy()
    {
        if (newPartDisplay != null) {
            Destroy (newPartDisplay);
        }
        if (revealParticles != null) {
            Destroy (revealParticles);
        }
    }

    /// <summary>
    /// Builds a display object showing the awarded part's mesh, with a head or torso reference
    /// model for those types. It parents the display under fresh particles, raises it 4 units over
    /// one second and spins it through 360° over two seconds. After a 2 s hold it shrinks away, and
    /// one second later everything is destroyed.
    /// </summary>
    IEnumerator RevealNewPart()
    {
        if (sfxLoop != null) {
            sfxLoop.Stop ();
            sfxLoop = null;
        }

        newPartDisplay = new GameObject("NewPartReveal");

        GameObject partRef = null;
        if (part.partType == CustomizationManager.PartType.head) {
            partRef = Instantiate (CollectionManager.Instance.headRef);
        }
        if (part.partType == CustomizationManager.PartType.chest) {
            partRef = Instantiate (CollectionManager.Instance.torsoRef);
        }
        if (partRef != null) {
            partRef.transform.parent = newPartDisplay.transform;
            SystemManager.ZeroOutTransform (partRef.transform);
        }

        MeshFilter mesh = newPartDisplay.AddComponent<MeshFilter> ();
        mesh.sharedMesh = part.mesh;
        MeshRenderer rend = newPartDisplay.AddComponent<MeshRenderer> ();
        rend.sharedMaterial = CollectionManager.Instance.newPartMaterial;

        ScaleTransition transition = newPartDisplay.AddComponent<ScaleTransition> ();

        revealParticles = Instantiate (CollectionManager.Instance.newPartParticles);
        newPartDisplay.transform.parent = revealParticles.transform;
        SystemManager.ZeroOutTransform (newPartDisplay.transform);
        revealParticles.transform.position = transform.position;
        revealParticles.transform.up = transform.up;

        float timer = 0;
        Vector3 targetPos = transform.position + transform.up * 4;
        // timer reaches 1 after about one second, so the Lerp carries the particles from the
        // marker to 4 units along its up axis.
        while (timer < 1) {
            timer += Time.deltaTime;
            revealParticles.transform.position = Vector3.Lerp (transform.position, targetPos, timer);
            yield return null;
        }

        timer = 0;
        while (timer < 1) {
            // Halving the step makes the turn take two seconds: timer 0.5 gives 180°.
            timer += Time.deltaTime/2;
            newPartDisplay.transform.localRotation = Quaternion.Euler (new Vector3(0, timer * 360, 0));
            yield return null;
        }
        yield return new WaitForSeconds (2);

        transition.ShrinkAndDestroy ();
        yield return new WaitForSeconds (1);

        // Destroying the particles also removes the display object, which is their child.
        Destroy (revealParticles);
        Destroy (gameObject);
    }
}
