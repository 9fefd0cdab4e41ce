/*
 * Steps a child particle system by hand with unscaled delta time, so it animates regardless of
 * Time.timeScale. PlayParticles restarts it, and systems not set to play on awake stop updating
 * after five seconds of real time.
 */
using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour
{
    ParticleSystem ps;
    bool play;
    public bool playOnAwake;

    private float shutdownTimer = 5f;
    private float shutdownTimerMax = 5f;

    private void Awake()
    {
        if (ps == null)
        {
            ps = GetComponentInChildren<ParticleSystem>();
            // Simulating one start lifetime on first load fills the system with particles before
            // its first visible frame.
            ps.Simulate(ps.startLifetime, true, true);
        }

        if (playOnAwake)
        {
            PlayParticles();
        }
        else
        {
            enabled = false;
        }

    }

    public void PlayParticles()
    {
        enabled = true;
        shutdownTimer = shutdownTimerMax;

        if (ps == null)
        {
            ps = GetComponentInChildren<ParticleSystem>();
        }

        if (ps != null)
        {
            play = true;
            // Simulating zero time with restart set resets the system to its beginning.
            ps.Simulate(0f, true, true);
        }
    }

    private void Update()
    {
        if (play)
        {
            ps.Simulate(Time.unscaledDeltaTime, true, false);

            if (!playOnAwake)
            {
                shutdownTimer -= Time.unscaledDeltaTime;
                if (shutdownTimer <= 0f)
                {
                    // Disabling the component stops Update, freezing the simulation until
                    // PlayParticles enables it again.
                    enabled = false;
                }
            }
        }
    }
}
