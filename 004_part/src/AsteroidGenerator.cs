using UnityEngine;

// Fills each new system with an asteroid belt beyond its planets and a few comets around its sun.
// Everything it spawns is its child, so a warp can clear it.
public class AsteroidGenerator : MonoBehaviour
{
    public static AsteroidGenerator Instance;

    public GameObject asteroidPrefab; // with a Rigidbody
    public GameObject cometPrefab;    // a Satelite
    public int asteroidCount = 40;
    public int cometCount = 3;
    public float beltWidth = 100f;
    public ParticleSystem stardust;   // the dust the robot flies through, kept outside this object
    public float stardustBoost = 100f; // added to the robot's boost for each second it boosts through the dust
    public GameObject stormCloudPrefab; // a StormCloud, put ahead of the robot as a long boost ends

    private void Awake()
    {
        Instance = this;
    }

    public void SpawnSystemAsteroids(float distanceFromSun)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < asteroidCount; i++)
        {
            GameObject asteroid = Instantiate(asteroidPrefab, Random.onUnitSphere * (distanceFromSun + Random.Range(0f, beltWidth)), Random.rotation);
            asteroid.transform.localScale *= Random.Range(0.5f, 2f);
            asteroid.transform.parent = transform;
            asteroid.AddComponent<Asteroid>();
        }

        for (int i = 0; i < cometCount; i++)
        {
            GameObject comet = Instantiate(cometPrefab, Random.onUnitSphere * Random.Range(distanceFromSun * 0.5f, distanceFromSun), Quaternion.identity);
            comet.transform.parent = transform;
        }
    }

    // the belt holds still while the robot is on a planet
    public void LockAsteroidPhysics(bool locked)
    {
        foreach (Asteroid asteroid in GetComponentsInChildren<Asteroid>())
        {
            asteroid.GetComponent<Rigidbody>().isKinematic = locked;
        }
    }

    // the robot boosting through the dust gathers it
    private void Update()
    {
        if (stardust.isPlaying && WalkControl.Instance.playerState == WalkControl.PlayerState.boosting)
        {
            WalkControl.Instance.stardustBoost += stardustBoost * Time.deltaTime;
        }
    }

    public void ResetStardust()
    {
        Debug.Log("Stardust reset, the boost had gathered " + WalkControl.Instance.stardustBoost);
        stardust.Clear();
        stardust.Play();
        // the end of a boost through a second's dust or more: a storm cloud ahead, where the robot coasts on
        if (WalkControl.Instance.stardustBoost >= stardustBoost)
        {
            Transform hips = WalkControl.Instance.hips.transform;
            Instantiate(stormCloudPrefab, hips.position + hips.GetComponent<Rigidbody>().velocity.normalized * 150f, Quaternion.identity);
        }
    }

    public void ClearStardust()
    {
        stardust.Stop();
        stardust.Clear();
    }
}
