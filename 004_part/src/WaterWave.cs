using UnityEngine;
using System.Collections;

// A ring wave from a deep footstep: it spreads over the water (wrecking boats in its trigger) and sinks away.
public class WaterWave : MonoBehaviour
{
    public float lifetime = 1.5f;
    public float maxSize = 8f;

    public void PlayWave()
    {
        StartCoroutine(Spread());
    }

    IEnumerator Spread()
    {
        float height = transform.localScale.y;
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime / lifetime;
            float size = Mathf.Lerp(0.1f, maxSize, timer);
            transform.localScale = new Vector3(size, height * (1f - timer), size);
            yield return null;
        }
        Destroy(gameObject);
    }
}
