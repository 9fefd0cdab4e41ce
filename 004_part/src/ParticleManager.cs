/*
 * Plays pooled one-shot particle effects at a given transform, a collision contact or a fuel
 * pickup, and hands out pooled eye-laser objects. Each Play method reuses the first pooled system
 * whose ParticleSystem is not playing. If none is free it instantiates the prefab under this
 * manager and adds it to that pool, so pools only grow. The new or reused object is then moved to
 * the target and played. EyeLazer uses the object's active state instead, leaving activation to
 * the caller.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the last manager that woke.
    /// </summary>
    public static ParticleManager Instance;

    public GameObject humanExplosion;
    public GameObject buildingExplosion;
    public GameObject lazerExplosion;
    public GameObject asteroidExplosion;

    public GameObject largeBuildingExplosion;
    public GameObject mediumBuildingExplosion;

    public GameObject eyeLazerPrefab;
    public GameObject impactPrefab;
    public GameObject fuelCollectPrefab;
    public GameObject towerExplosionPrefab;
    public GameObject boulderExplosion;
    public GameObject waterSplash;
    public GameObject monsterDissolve;

    /// <summary>
    /// One list per effect; an entry is free again once its ParticleSystem reports it is no longer
    /// playing.
    /// </summary>
    List<GameObject> humanExplosionsPool = new List<GameObject>();
    List<GameObject> buildingExplosionsPool = new List<GameObject>();
    List<GameObject> lazerExplosionsPool = new List<GameObject>();
    List<GameObject> asteroidExplosionsPool = new List<GameObject>();

    List<GameObject> largeBuildingExplosionsPool = new List<GameObject>();
    List<GameObject> mediumBuildingExplosionsPool = new List<GameObject>();
    List<GameObject> eyeLazersPool = new List<GameObject>();
    List<GameObject> impactsPool = new List<GameObject>();
    List<GameObject> fuelCollectPool = new List<GameObject>();
    List<GameObject> towerExplosionsPool = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    public void PlayLargeBuildingExplosion(Transform explodingObject)
    {
        GameObject availableObject = null;
        // The loop runs over the whole list but keeps only the first free entry.
        foreach (GameObject explosion in largeBuildingExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        // Two explosions at once with one free entry leave the pool with two; the second call
        // creates and keeps a new instance.
        if (availableObject == null) {
            availableObject = Instantiate (largeBuildingExplosion);
            availableObject.transform.parent = transform;
            largeBuildingExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }

    public void PlayMediumBuildingExplosion(Transform explodingObject)
    {
        GameObject availableObject = null;
        foreach (GameObject explosion in mediumBuildingExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (mediumBuildingExplosion);
            availableObject.transform.parent = transform;
            mediumBuildingExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }

    public void PlayTowerExplosion(Transform explodingObject)
    {
        GameObject availableObject = null;
        foreach (GameObject explosion in towerExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (towerExplosionPrefab);
            availableObject.transform.parent = transform;
            towerExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }

    public void PlayBuildingExplosion(Transform explodingObject)
    {
        GameObject availableObject = null;
        foreach (GameObject explosion in buildingExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (buildingExplosion);
            availableObject.transform.parent = transform;
            buildingExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }

    public void PlayLazerExplosion(Transform explodingObject, bool large)
    {
        GameObject availableObject = null;
        foreach (GameObject explosion in lazerExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (lazerExplosion);
            availableObject.transform.parent = transform;
            lazerExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        // The scale is set on every reuse, so a small blast after a large one does not inherit
        // scale 1, and the other way round.
        if (large) {
            availableObject.transform.localScale = Vector3.one;
        } else {
            availableObject.transform.localScale = Vector3.one * 0.5f;
        }
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }
    public void PlayAsteroidExplosion(Transform explodingObject)
    {
        GameObject availableObject = null;
        foreach (GameObject explosion in asteroidExplosionsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (asteroidExplosion);
            availableObject.transform.parent = transform;
            asteroidExplosionsPool.Add (availableObject);
        }
        availableObject.transform.position = explodingObject.position;
        availableObject.transform.rotation = explodingObject.rotation;
        // The asteroid's own scale is copied so the blast matches the rock's size.
        availableObject.transform.localScale = explodingObject.transform.localScale;

        ParticleSystem particles = availableObject.GetComponent<ParticleSystem> ();
        // Stop and Clear reset any leftover particles before restarting the reused system.
        particles.Stop ();
        particles.Clear ();
        particles.Play ();
    }

    /// <summary>
    /// Returns the first inactive pooled laser, or a new inactive one that is not parented to this
    /// manager. Activating it is the caller's job, and that makes it unavailable until it is
    /// deactivated again.
    /// </summary>
    public GameObject EyeLazer()
    {
        for (int i = 0; i < eyeLazersPool.Count; i++) 
        {
            if (!eyeLazersPool[i].activeSelf)
            {
                return eyeLazersPool[i];
            }
        }

        GameObject newObject = Instantiate (eyeLazerPrefab);
        newObject.SetActive (false);
        eyeLazersPool.Add (newObject);
        return newObject;
    }

    public void PlayImpact(Collision collision)
    {
        // Collisions with relative speed under 1 make no effect.
        if (collision.relativeVelocity.magnitude < 1) {
            return;
        }
        GameObject availableObject = null;
        foreach (GameObject explosion in impactsPool) {
            if (availableObject == null) {
                if (!explosion.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = explosion;
                }
            }
        }
        if (availableObject == null) {
            availableObject = Instantiate (impactPrefab);
            availableObject.transform.parent = transform;
            impactsPool.Add (availableObject);
        }
        // Needs at least one contact point. The effect sits at the first contact, with its forward
        // axis along that contact's normal.
        availableObject.transform.position = collision.contacts [0].point;
        availableObject.transform.forward = collision.contacts [0].normal;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }

    public void PlayFuelCollect(Transform parentObject)
    {
        GameObject availableObject = null;
        foreach (GameObject fuelSource in fuelCollectPool) 
        {
            if (availableObject == null) 
            {
                if (!fuelSource.GetComponent<ParticleSystem> ().isPlaying) {
                    availableObject = fuelSource;
                }
            }
        }
        if (availableObject == null) 
        {
            availableObject = Instantiate (fuelCollectPrefab);
            availableObject.transform.parent = transform;
            fuelCollectPool.Add (availableObject);
        }
        availableObject.transform.position = parentObject.position;
        availableObject.transform.rotation = parentObject.rotation;
        // The scale is copied from the collected object, as for asteroids.
        availableObject.transform.localScale = parentObject.transform.localScale;
        availableObject.GetComponent<ParticleSystem> ().Play ();
    }
}
