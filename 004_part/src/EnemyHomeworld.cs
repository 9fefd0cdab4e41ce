/*
 * Builds and runs the enemy planet. Setup works over many frames: it starts two ambience loops,
 * waits for terrain deformation, spawns ten docile monsters on the far side, generates the surface
 * texture, then scatters target, rare and generic props before removing Deformer objects. Each
 * destroyed critical prop calls CriticalTargetDestroyed, which counts the hit, forces the landed
 * player off and starts TotalDestruction once the count equals the number of targets actually
 * placed. Landed plays dialog gated by hit thresholds. Update scales a constant camera shake with
 * hits. TotalDestruction runs the ending and reloads scene 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Moona;

public class EnemyHomeworld : MonoBehaviour
{
    private MHandle ambienceDefault;
    private MHandle ambienceDanger;

    public GameObject[] genericProps;
    public GameObject[] rareProps;
    public GameObject targetProp;

    public ParticleSystem destructionParticles;

    private Transform mainCam;

    public Transform ambienceRotator;
    public GameObject creditsParent;

    private float idleTimer;
    public int criticalHits;
    /// <summary>
    /// Caps retries in the rare and generic loops; in the target loop it only decides when an extra
    /// frame is yielded.
    /// </summary>
    private int spawnAttemptsMax = 20;
    /// <summary>
    /// Reset to 0 in Setup and incremented for each target actually placed, so it can end below
    /// ten.
    /// </summary>
    private int criticalTargets = 10;

    private float endCreditsMusicVol = 0.6f;
    /// <summary>
    /// One flag per Landed dialog line, indices 0–3, so each line is attempted at most once.
    /// </summary>
    bool[] dialogProgress = new bool[4];

    public IEnumerator Setup()
    {
        // Both loops play from the rotator's first child, which Update turns toward the camera
        // every frame.
        ambienceDefault = AudioManager.Instance.enemyPlanetDefault.Play(ambienceRotator.GetChild(0));
        ambienceDanger = AudioManager.Instance.enemyPlanetDanger.Play(ambienceRotator.GetChild(0));

        PlanetoidSetup planet = GetComponent<PlanetoidSetup>();

        TerrainDeformation deform = GetComponent<TerrainDeformation>();
        // Nothing is spawned until the terrain coroutine has finished.
        yield return StartCoroutine(deform.ConfigurePlanetTerrain());

        int cloneCount = 10;
        for (int i = 0; i < cloneCount; i++)
        {
            GameObject clone = planet.SpawnMonster();
            Monster ms = clone.GetComponent<Monster>();
            ms.MoveToFarSideOfPlanet();
            ms.docile = true;

            // One monster is spawned per frame.
            yield return null;

        }

        planet.planetTex = TextureGenerator.Instance.NewGeneratedTexture();
        GetComponent<Renderer>().material.mainTexture = planet.planetTex;

        yield return null;

        // Shared by all three placement loops: every 100 failed checks the coroutine yields a
        // frame, spreading the search cost.
        int checksThisFrame = 0;
        int checksPerFrame = 100;

        int targetPropCount = 10;
        criticalTargets = 0;
        for (int i = 0; i < targetPropCount; i++)
        {
            int spawnAttempts = 0;
            Vector3 spawnPoint = planet.SpawnPoint();
            // Target placement has no retry cap; it keeps drawing points until one passes the
            // radius-8 check, yielding every 100 failures.
            while (!planet.CheckSpawnPointAvailability(spawnPoint, false, false, false, 8))
            {
                spawnPoint = planet.SpawnPoint();
                spawnAttempts++;
                checksThisFrame++;

                if(checksThisFrame >= checksPerFrame)
                {
                    checksThisFrame = 0;
                    yield return null;
                }
            }

            // A target is placed and counted only if this second check passes; otherwise this
            // iteration places nothing and criticalTargets stays lower.
            if (planet.CheckSpawnPointAvailability(spawnPoint, false, false, false, 0.75f))
            {
                GameObject prop = Instantiate(targetProp) as GameObject;

                prop.transform.position = spawnPoint;
                // Points the prop's up axis away from the planet center so it stands upright on
                // the surface.
                prop.transform.up = spawnPoint - planet.transform.position;

                prop.transform.parent = planet.transform;
                criticalTargets++;

                // A search that needed more than 20 retries earns one extra frame.
                if (spawnAttempts > spawnAttemptsMax)
                {
                    spawnAttempts = 0;
                    yield return null;
                }
            }
            // Each iteration yields at least once, so target placement takes at least ten frames.
            yield return null;
        }


        int rarePropCount = 10;
		for (int i = 0; i < rarePropCount; i++) {
            int spawnAttempts = 0;
            Vector3 spawnPoint = planet.SpawnPoint();
			// The search gives up after 20 retries; the last point drawn then goes to the check
			// below, which decides whether a rare prop is placed.
			while (!planet.CheckSpawnPointAvailability (spawnPoint, false, false, false, 6) && spawnAttempts < spawnAttemptsMax) {
                spawnPoint = planet.SpawnPoint ();
                spawnAttempts++;
                checksThisFrame++;

                if (checksThisFrame >= checksPerFrame)
                {
                    checksThisFrame = 0;
                    yield return null;
                }
            }

            if (planet.CheckSpawnPointAvailability (spawnPoint, false, false, false, 5f))
            {
				// Integer Random.Range excludes its upper bound, so any index in rareProps can be
				// chosen; an empty array throws.
				GameObject prop = Instantiate (rareProps [Random.Range (0, rareProps.Length)]) as GameObject;

				prop.transform.position = spawnPoint;
                prop.transform.up = spawnPoint - planet.transform.position;

				prop.transform.parent = planet.transform;
			}
            yield return null;
		}





        int genericPropCount = 250;
		for (int i = 0; i < genericPropCount; i++) {
			int spawnAttempts = 0;

            Vector3 spawnPoint = planet.SpawnPoint ();
			// Same capped search as for rare props, but the search and the placement check below
			// both use radius 4.
			while (!planet.CheckSpawnPointAvailability (spawnPoint, false, false, false, 4) && spawnAttempts < spawnAttemptsMax) {
                spawnPoint = planet.SpawnPoint ();
                spawnAttempts++;
                checksThisFrame++;

                if (checksThisFrame >= checksPerFrame)
                {
                    checksThisFrame = 0;
                    yield return null;
                }
            }

			if (planet.CheckSpawnPointAvailability (spawnPoint, false, false, false, 4)) {
				GameObject prop = Instantiate (genericProps [Random.Range (0, genericProps.Length)]) as GameObject;

				prop.transform.position = spawnPoint;
                prop.transform.up = spawnPoint - planet.transform.position;

				prop.transform.parent = planet.transform;
			}
            yield return null;
		}

        // Setup does not finish until the texture generator's render is no longer pending.
        while (TextureGenerator.Instance.waitingForRender)
        {
            yield return null;
        }

		// Every Deformer under the planet has its whole GameObject destroyed as the last setup
		// step.
		Deformer[] allDeformers = GetComponentsInChildren<Deformer>();
		foreach(Deformer d in allDeformers)
		{
			Destroy(d.gameObject);
		}
	}


    public void Landed()
    {
        if(!dialogProgress[0])
        {
            RobotThoughts.Instance.TryPlayNarrativeThoughts(RobotThoughts.Instance.finalWatcherDialog[0].thoughts);
            dialogProgress[0] = true;
        }

        if (criticalHits >= 2 && !dialogProgress[1])
        {
            RobotThoughts.Instance.TryPlayNarrativeThoughts(RobotThoughts.Instance.finalWatcherDialog[1].thoughts);
            dialogProgress[1] = true;
        }

        if (criticalHits >= 5 && !dialogProgress[2])
        {
            RobotThoughts.Instance.TryPlayNarrativeThoughts(RobotThoughts.Instance.finalWatcherDialog[2].thoughts);
            dialogProgress[2] = true;
        }
        if (criticalHits >= 8 && !dialogProgress[3])
        {
            RobotThoughts.Instance.TryPlayNarrativeThoughts(RobotThoughts.Instance.finalWatcherDialog[3].thoughts);
            dialogProgress[3] = true;
        }
    }

    public void CriticalTargetDestroyed()
    {
        criticalHits++;
        WalkControl.Instance.TriggerVibration(0.5f, 0.5f, 0.25f, 0.25f);
        SteadyCam.Instance.ShakeCamera(1, 0.3f);
        // The landed player is forced off after every critical hit except the one that brings
        // criticalHits up to criticalTargets.
        if (WalkControl.Instance.landedPlanet != null && criticalHits < criticalTargets)
        {
            WalkControl.Instance.ForcedTakeoff();
        }

        // With ten targets placed, the tenth hit starts the ending sequence.
        if(criticalHits == criticalTargets)
        {
            StartCoroutine(TotalDestruction());
        }
    }

    void Update()
    {
        //convenience find maincamera
        if (mainCam == null)
        {
            mainCam = Camera.main.transform;
        }

        if (!EndGameManager.endCredits)
        {
            if (Time.timeScale > 0)
            {
                if (WalkControl.Instance.landedPlanet == this.gameObject)
                {
                    // Shake is criticalHits / 100: 4 hits give 0.04 shake and an RTPC value of
                    // 0.4; 10 hits give 0.1 and 1.
                    float vibSpeed = (criticalHits) / 10f / 10f;
                    SteadyCam.Instance.constantShakeLevel = vibSpeed;
                    MRtpcManager.SetRtpc(2143130908, vibSpeed * 10f);

                    // The idle timer advances only while landed here, unpaused, before the
                    // credits, and below five hits; it resets after each hint, giving one hint per
                    // 60 seconds of that time.
                    if (criticalHits < 5)
                    {
                        //increment idle timer
                        idleTimer += Time.deltaTime;
                        if (idleTimer > 60f)
                        {
                            PlayHint();
                            idleTimer = 0f;
                        }
                    }
                }
            }
        }

      
        //rotate ambience toward the player
	    ambienceRotator.LookAt(mainCam);
    }

    void PlayHint()
    {
       RobotThoughts.Instance.PlayEnemyPlanetHint();
    }

    void OnDestroy()
    {
        // Both ambience handles are stopped and cleared when the planet object is destroyed.
        if(ambienceDanger != null)
        {
            ambienceDanger.Stop();
            ambienceDanger = null;
        }

        if(ambienceDefault != null)
        {
            ambienceDefault.Stop();
            ambienceDefault = null;
        }
    }

    IEnumerator TotalDestruction()
    {
        MusicManager.Instance.MuteMusic(true, 2);
        // The flag is raised before the final line is played; the loop below then waits until it
        // is false again.
        RobotThoughts.waitForDialog = true;
        yield return new WaitForSeconds(0.5f);
        RobotThoughts.Instance.TryPlayNarrativeThoughts(RobotThoughts.Instance.finalWatcherDialog[4].thoughts);

        WalkControl.Instance.SetVibration(0.1f, 0.1f);
        SteadyCam.Instance.constantShakeLevel = 0.1f;

        //wait for end of frame so that there's no millisecond of music
        yield return new WaitForEndOfFrame();

        while(RobotThoughts.waitForDialog)
        {
            yield return null;
        }
        
        EndGameManager.endCredits = true;


        // The shake and vibration ramp from 0 to 1 over about five seconds of scaled time, since
        // each frame adds deltaTime / 5.
        float timer = 0;
        while(timer < 1f)
        {
            timer += Time.deltaTime / 5f;

            WalkControl.Instance.SetVibration(timer, timer);
            SteadyCam.Instance.constantShakeLevel = timer;
            yield return null;
        }

        WalkControl.Instance.SetVibration(0f, 0f);
        SteadyCam.Instance.constantShakeLevel = 0f;

        EndGameManager.Instance.blackScreen.alpha = 1f;

        MusicManager.Instance.endCreditsMusic.volume = endCreditsMusicVol;
        MusicManager.Instance.endCreditsMusic.Play();

        // Every later credits wait is a multiple of this length: four of them before the reveal
        // and eight before the credits.
        float barsLength = 2.8235294740340495f;
        {
            AudioManager.Instance.MuteAllSFX();
            // At 0.05 time scale the scene runs slowly, while WaitForSecondsRealtime keeps these
            // waits in real seconds; barsLength * 4 is about 11.3 s.
            Time.timeScale = 0.05f;
            yield return new WaitForSecondsRealtime(barsLength * 4);
            SteadyCam.Instance.AdjustZoom(-20);
            SteadyCam.Instance.OverrideControl(true);
            EndGameManager.Instance.blackScreen.alpha = 0f;
            RobotThoughts.waitForDialog = false;
            WalkControl.Instance.ForcedTakeoff(false);

            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_EnemyFactoryDestroyed, false);
            SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.EnemyPlanetDestroyed, true);
            SaveGameManager.Instance.UpdateSaveFile();

            destructionParticles.Play();

            // Runs alongside this sequence and also uses realtime waits, so the slow time scale
            // does not stretch it.
            StartCoroutine(DestroyAllProps());

            yield return new WaitForSecondsRealtime(barsLength * 8);

            //fetch credit players
            Animator[] anims = creditsParent.GetComponentsInChildren<Animator>();

            for(int i = 0; i < anims.Length; i++)
            {
                anims[i].Play("CreditIn");
                // Each animator's GameObject name must start with a digit, or int.Parse throws; a
                // name starting with 2 holds the credit about 4.24 real seconds.
                int waitMultiplier = int.Parse(anims[i].gameObject.name.Substring(0, 1));
                yield return new WaitForSecondsRealtime(barsLength / 4 * 3 * waitMultiplier);

                // Every credit but the last gets a quarter-length gap after CreditOut; the last
                // one's exit leads into the final wait.
                if (i < anims.Length - 1)
                {
                    anims[i].Play("CreditOut");
                    yield return new WaitForSecondsRealtime(barsLength / 4);
                }
                else
                {
                    anims[i].Play("CreditOut");
                }
            }
            yield return new WaitForSecondsRealtime(barsLength);
        }

        EndGameManager.Instance.blackScreen.alpha = 1f;
        // Normal time is restored before the five-second scaled wait, so the scene load follows
        // after about five real seconds.
        Time.timeScale = 1f;

        // The music fade is started on AudioManager, not on this object.
        AudioManager.Instance.StartCoroutine(AudioManager.Instance.FadeOutSFX(MusicManager.Instance.endCreditsMusic, 5f));
        yield return new WaitForSeconds(5f);
        SceneManager.LoadScene(1);
	}

    IEnumerator DestroyAllProps()
    {
        // Only props that have not already exploded get a large explosion, one every half real
        // second; the props themselves are left in place.
        EnemyFactoryProp[] allprops = GetComponentsInChildren<EnemyFactoryProp>();
        foreach(EnemyFactoryProp factoryProp in allprops)
        {
            if(!factoryProp.IsDestroyed())
            {
                ParticleManager.Instance.PlayLargeBuildingExplosion(factoryProp.transform);
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
    }
}
