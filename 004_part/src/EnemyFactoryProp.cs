/*
 * Runs one destructible prop on the enemy planet. On start it hands an attached BoulderBall the
 * parent planet's position, and it gives about 40% of props that have a particle effect repeated
 * flame bursts while their body stays kinematic. The first contact from a landed player explodes
 * the prop once: a critical prop reports to the parent EnemyHomeworld, starts smoke and hides
 * itself, while any other is released to physics or destroyed. Recharger props feed fuel during
 * player contact. EnemyHomeworld reads IsDestroyed at the end to skip props that already exploded.
 */
using System.Collections;
using UnityEngine;
using Moona;

public class EnemyFactoryProp : MonoBehaviour
{
    public ParticleSystem particles;
    public ParticleSystem chargeGlow;
    public ParticleSystem smoke;
    public bool recharger;
    public bool randomParticle = true;
    public bool destroyOnContact = true;
    public bool criticalHit;
    /// <summary>
    /// Only a critical hit sets this handle; OnDestroy stops the loop so the smoke sound does not
    /// outlive the prop.
    /// </summary>
    private MHandle smokeLoop;

    private Rigidbody r;
    /// <summary>
    /// Set on the first qualifying player contact, so later collisions cannot explode the prop a
    /// second time.
    /// </summary>
    private bool destroyed;

    void Awake()
    {
        r = GetComponent<Rigidbody>();
    }

    public bool IsDestroyed()
    {
        return destroyed;
    }

    /// <summary>
    /// Start is a coroutine so the flame-burst loop can wait between bursts.
    /// </summary>
    IEnumerator Start()
    {
        BoulderBall ball = GetComponent<BoulderBall>();

        if (ball)
        {
            // GetComponentInParent must find a PlanetoidSetup above this object, or reading its
            // transform throws.
            ball.gravCenter = GetComponentInParent<PlanetoidSetup>().transform.position;
        }

        if (particles != null && randomParticle)
        {
            // Random.value lies in [0, 1], so about 60% of these props lose their particle object
            // and the rest keep it for the burst loop.
            if (Random.value < 0.6f)
            {
                Destroy(particles.gameObject);
            }
            else
            {
                // The kinematic test runs before each 5–10 second wait, so a burst can still fire
                // once after a hit releases the body.
                while(r.isKinematic)
                {
                    yield return new WaitForSeconds(Random.Range(5f, 10f));
                    AudioManager.Instance.enemyFactoryFlameBurst.Play(particles.transform);
                    particles.Play();
                }
            }
        }


    }

    void OnCollisionEnter(Collision other)
    {
        // With destroyOnContact off, collisions are ignored entirely, impact effects included.
        if (destroyOnContact)
        {
            // Impact sound and particles play for any colliding object; only the player can go on
            // to destroy the prop.
            AudioManager.Instance.PlayDomeImpact(other);
            ParticleManager.Instance.PlayImpact(other);
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                //bail if not landed
                if (WalkControl.Instance.landedPlanet == null)
                {
                    return;
                }

                if (!destroyed)
                {
                    destroyed = true;
                    if (criticalHit)
                    {
                        ParticleManager.Instance.PlayLargeBuildingExplosion(transform);
                        AudioManager.Instance.weakSpotDestroyed.Play(transform.position);
                    }
                    else
                    {
                        ParticleManager.Instance.PlayMediumBuildingExplosion(transform);
                        AudioManager.Instance.mediumExplosion.Play(transform.position);
                    }

                    if (criticalHit)
                    {
                        // Requires an EnemyHomeworld in the parents; each critical prop adds one
                        // to its hit count.
                        GetComponentInParent<EnemyHomeworld>().CriticalTargetDestroyed();
                        smoke.Play();
                        smokeLoop = AudioManager.Instance.weakspotSmokeLoop.Play(transform.position);
                        // The prop is hidden and made non-solid rather than destroyed, so this
                        // component and its smokeLoop handle stay alive.
                        GetComponent<Renderer>().enabled = false;
                        GetComponent<Collider>().enabled = false;

                    }
                    else if (r != null)
                    {
                        // A non-critical prop with a rigidbody is released to physics and its
                        // flames stopped; one without a rigidbody is removed.
                        r.isKinematic = false;
                        if (particles)
                        {
                            particles.Stop();
                        }
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }


            }
        }
    }

    private void OnDestroy()
    {
        if (smokeLoop != null)
        {
            smokeLoop.Stop();
            smokeLoop = null;
        }
    }

    void OnCollisionStay(Collision other)
    {
        // Fuel is added with the frame's delta time, so the amount grows with how long the player
        // stays in contact.
        if (recharger)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                ResourceManager.Instance.AddFuel(Time.deltaTime);
                // The glow and charge sound start only when the glow is not already playing, so
                // steady contact does not restart them each step.
                if (!chargeGlow.isPlaying)
                {
                    AudioManager.Instance.chargePlatform.Play(transform.position);
                    chargeGlow.Play();
                }
            }
        }
    }
}
