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

    public void ResetStardust()
    {
        stardust.Clear();
        stardust.Play();
    }

    public void ClearStardust()
    {
        stardust.Stop();
        stardust.Clear();
    }
}
