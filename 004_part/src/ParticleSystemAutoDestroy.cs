/*
 * Destroys its GameObject once the attached ParticleSystem is no longer alive; it does nothing
 * without one.
 */
using UnityEngine;
public class ParticleSystemAutoDestroy : MonoBehaviour
{
    private ParticleSystem ps;

    public void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    public void Update()
    {
        if (ps)
        {
            if (!ps.IsAlive())
            {
                Destroy (this.gameObject);
            }
        }
    }
}
