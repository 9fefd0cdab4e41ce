using UnityEngine;

// Marks the asteroids AsteroidGenerator spawns (a comet hitting one does not burst)
public class Asteroid : MonoBehaviour
{
}
