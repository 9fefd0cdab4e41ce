/*
 * Runs the start-up load and the warp between star systems: it builds each new standard system's
 * sun, planets, wormholes and asteroids, or switches to the secret or enemy system. Start waits
 * for UI scaling, the dummy planet and the background star and sky textures, then clears the
 * loading screen and may play the story intro. InitiateWarp starts WarpToNewSystem, which fades
 * the light, moves the player's rigidbodies and hands off to CreateNewSystem, EnterSystemX or
 * EnterEnemySystem; each of these ends by starting ExitWarp. Nothing in this class sets
 * waitingOnNewStars false, so its waits depend on another caller clearing it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;

public class SystemManager : MonoBehaviour {
	/// <summary>
	/// Set false once the first Start sequence has passed the star-texture wait.
	/// </summary>
	public static bool quickLoad = true;
	/// <summary>
	/// True from Awake until Start has finished the whole initial sequence, including any story
	/// intro.
	/// </summary>
	public static bool isInit = true;
	public static SystemManager Instance;
	public ParticleSystem warpParticles;
	public ParticleSystem tunnelParticles;
	public ParticleSystem ambientParticles;
	public GameObject sun;
	public GameObject systemX;
	public Light sunLight;
	public Light systemXLight;
	/// <summary>
	/// Set true just after the black loading screen is hidden, before the story intro runs.
	/// </summary>
	public bool initLoadingComplete = false;

	public int planetsConfigured = 0;
	/// <summary>
	/// Counts visits against planetsInThisSystem; CreateNewSystem resets it to 0 and sets
	/// planetsInThisSystem to the new planet count.
	/// </summary>
	private int planetsVisitedInThisSystem = 0;

	public Camera warpCamera;
	/// <summary>
	/// Static guard against overlapping warps. WarpToNewSystem sets it true before its first yield,
	/// so a second InitiateWarp in the same frame is already refused. ExitWarp clears it.
	/// </summary>
	static public bool isWarping = false;
	private bool warpExitPending = false;
	/// <summary>
	/// Awake sets this true so the starting system counts as cleared; CreateNewSystem sets it false
	/// for every new standard system.
	/// </summary>
	public bool systemBossDefeated = false;

	public GameObject outerFrame;
	public GameObject titleOverlay;
	public GameObject blackLoad;
	public PlanetoidSetup initPlanet;
	public GameObject player;
	public GameObject blackholePrefab;
    public GameObject spaceStationPrefab;
	public LayerMask allLayers;

	private int planetsInThisSystem = 1;
	public int minPlanets = 5;
	public int maxPlanets = 10;

	public PlanetType[] planetTypes;
    public PlanetType nonCombatPlanet;

	public bool isFirstWarp = true;
	public bool isTitleWarp = true;
	public Text warpScreenText;
	public float systemSunScale = 500f;

	public Color systemColour;
	public EnemyHomeworld enemyHomeworld;
	public bool enemyHomeworldAvailable = false;

	/// <summary>
	/// Handle from the loop started when a warp begins; ExitWarp stops it and clears it.
	/// </summary>
	private MHandle wormholeLoop;

	/// <summary>
	/// Start and CreateNewSystem spin on this after starting GenerateStarTexture, so the sequence
	/// stalls until it is set false.
	/// </summary>
	public bool waitingOnNewStars;

	public enum WarpType {
		Standard,
		SystemX,
		EnemySystem,
	};
	public WarpType systemType = WarpType.Standard;


	void OnEnable() {
		// Player colliders stay off until Start has built the dummy planet and turns them back on.
		TogglePlayerColliders(false);
	}

	public bool IsStandardSystem() {
		return systemType == WarpType.Standard;
	}

	private void TogglePlayerColliders(bool on) {
		var playerColliders = player.GetComponentsInChildren<Collider>();
		foreach (var collider in playerColliders) {
			collider.enabled = on;
		}
	}

	/// <summary>
	/// Returns true only on the call whose count equals the planet total. With 4 planets the fourth
	/// call returns true, and a fifth returns false because the test is equality, not at-least.
	/// </summary>
	public bool NewPlanetVisited() {
		planetsVisitedInThisSystem++;
		return
		(planetsVisitedInThisSystem == planetsInThisSystem);
	}

	public bool AllPlanetsVisited() {
		return (planetsVisitedInThisSystem == planetsInThisSystem);
	}

	void Awake () {
		isInit = true;
		isWarping = false;
		systemBossDefeated = true;
		// The starting system takes its sun size from the scene's sun x scale instead of a
		// generated value.
		systemSunScale = sun.transform.localScale.x;
		Instance = this;
	}

	IEnumerator Start () {
		
		// Holds the whole start-up until the UI scaling object is deactivated.
		while(SettingsManager.Instance.scalingUI.activeSelf) {
			yield return null;
		}

		yield return initPlanet.StartCoroutine(initPlanet.SetupDummyPlanet());
		TogglePlayerColliders(true);

		WorldSpaceUIManager.Instance.SetupPlanetLabels();

		//generate textures for background camera 
		waitingOnNewStars = true;
		// The star texture runs without being awaited; the sky texture is awaited, then the loop
		// below waits for the star flag.
		StartCoroutine(BackgroundCamera.Instance.GenerateStarTexture());
		yield return StartCoroutine(BackgroundCamera.Instance.GenerateSkyTexture());
		while(waitingOnNewStars) {
			yield return null;
		}

		quickLoad = false;

		// Needs a Wormhole in the scene; its ring is tinted to systemColour to match the ones
		// CreateNewSystem spawns.
		var wormhole = FindObjectOfType<Wormhole>();
		var wormMain = wormhole.ringFx.main;
		wormMain.startColor = systemColour;

		blackLoad.SetActive(false);
		initLoadingComplete = true;
        // The intro plays only while ReturnGame is unset; ExitWarp sets it after the first
        // standard warp, so later starts skip it.
        if(!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.ReturnGame)) {
		   yield return StartCoroutine(StartGameManager.Instance.StoryIntro());
        }

		isInit = false;
		// Worked out once per start-up: needs at least 3 clones defeated and the enemy planet not
		// yet destroyed.
		enemyHomeworldAvailable = SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.ClonesDefeated) >= 3 && !SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.EnemyPlanetDestroyed);
	}

	void Update() {
    }

    public void InitiateWarp(WarpType warpType) {
    	if(!isWarping) {
    		// Clears the start-up planet reference once a warp begins.
    		initPlanet = null;
    		StartCoroutine(WarpToNewSystem(warpType));
		}
    }

    IEnumerator WarpToNewSystem(WarpType warpType = WarpType.Standard) {
    	NotificationUIManager.Instance.HideNotification();
        MusicManager.Instance.StartWarp();
        wormholeLoop = AudioManager.Instance.wormholeLoop.Play2D(0f, -1f, 1f, 0f);
        isWarping = true;
        yield return null; //force at least a frame switch to reset camera FOV
        warpCamera.enabled = true;
        // Copies the main camera's field of view so the switch to the warp camera does not jump.
        warpCamera.fieldOfView = Camera.main.fieldOfView;
        ambientParticles.Stop();
        planetsConfigured = 0;
        var tunnelMat = tunnelParticles.GetComponent<Renderer>().material;
        // Tunnel tint starts fully opaque; ExitWarp fades its alpha to 0 over five seconds.
        tunnelMat.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, 1.0f));
        warpParticles.Play();
        yield return new WaitForSeconds(1f);

        warpCamera.GetComponent<Light>().enabled = true;
        var lightToFade = sunLight;
        // The destination decides which light fades. Standard and enemy warps fade the sun light
        // and zero the System X light; a System X warp fades the System X light and zeroes the sun
        // light.
        if(warpType == WarpType.Standard || warpType == WarpType.EnemySystem) {
            if(warpType == WarpType.Standard) {
                warpScreenText.text = StoryManager.Instance.GetLatestWarpHeadline();
            } else {
                warpScreenText.text = "???";
            }
            systemXLight.intensity = 0f;
        } else {
            warpScreenText.text = "???";
            lightToFade = systemXLight;
            sunLight.intensity = 0f;
        }
        // Fades to 0 over one second, because FadeLight's duration is 1.
        StartCoroutine(FadeLight(lightToFade, 0f));
        yield return new WaitForSeconds(1.5f);

        //setup new systems here
        var hips = WalkControl.Instance.hips.transform;
        // Taken before the rigidbodies move so the camera can be cut to the same relative spot.
        var cameraOffset = CameraFollow.Instance.transform.position - hips.position;
        float startOffset = 1200f;

        foreach(var rb in WalkControl.Instance.GetComponentsInChildren<Rigidbody>()) {
            var tarPos = hips.position;
            // Each body keeps its offset from the hips, shifted so the hips land at (0,0,1200).
            // Hips at (10,0,5) and a body at (11,2,5) give (1,2,1200). Turning kinematic on lets
            // the body be teleported and its velocity cleared.
            var rbTarget = new Vector3(0f, 0f, startOffset) + rb.transform.position - tarPos;
            rb.isKinematic = true;
            rb.transform.position = rbTarget;
            rb.velocity = Vector3.zero;
            rb.isKinematic = false;
        }

    	CameraFollow.Instance.HardCut(cameraOffset + new Vector3(0f, 0f, startOffset));
        outerFrame.GetComponent<UIAnimator>().Disable();
        titleOverlay.GetComponent<UIAnimator>().Enable();
        // After the first system is completed the title image is hidden and isTitleWarp stays
        // false.
        if(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted)) {
            titleOverlay.transform.Find("TitleImage").GetComponent<Image>().enabled = false;
            isTitleWarp = false;
        }

        StartCoroutine(ShiftCameraBackToDefault());

        // Each branch starts its own coroutine without waiting; that coroutine finishes the warp
        // by starting ExitWarp.
        if(warpType == WarpType.Standard) {
          	StartCoroutine(CreateNewSystem());
        } else if(warpType == WarpType.SystemX) {
            StartCoroutine(EnterSystemX());
        } else if(warpType == WarpType.EnemySystem) {
            StartCoroutine(EnterEnemySystem());
        }
    }

    IEnumerator EnterSystemX() {
        // Clears every generated child but the sun, and every asteroid, before the secret system
        // is shown.
        foreach (Transform child in transform) {
            if(child.gameObject != sun) {
                Destroy(child.gameObject);
            }
        }

        foreach (Transform child in AsteroidGenerator.Instance.transform) {
            Destroy (child.gameObject);
        }

        systemType = WarpType.SystemX;
        sun.SetActive(false);
        systemX.SetActive(true);
        // Regenerates the sky without touching the star texture, so this path does not wait on
        // waitingOnNewStars.
        yield return BackgroundCamera.Instance.StartCoroutine(BackgroundCamera.Instance.GenerateSkyTexture());

        yield return new WaitForSeconds(0.5f);
        WorldSpaceUIManager.Instance.SetupPlanetLabels();
        StartCoroutine(ExitWarp());
    }

    IEnumerator EnterEnemySystem() {
        
        foreach (Transform child in transform) {
            if(child.gameObject != sun) {
                Destroy(child.gameObject);
            }
        }

        foreach (Transform child in AsteroidGenerator.Instance.transform) {
            Destroy (child.gameObject);
        }

        // The enemy system runs with the sun object turned off.
        SunControl.Instance.gameObject.SetActive(false);

        enemyHomeworld.gameObject.SetActive(true);
        systemType = WarpType.EnemySystem;
        // Waits for the homeworld's setup before the sky is regenerated and the labels are
        // rebuilt.
        yield return StartCoroutine(enemyHomeworld.Setup());
        yield return BackgroundCamera.Instance.StartCoroutine(BackgroundCamera.Instance.GenerateSkyTexture());
        WorldSpaceUIManager.Instance.SetupPlanetLabels();
        StartCoroutine(ExitWarp());
    }

    IEnumerator ShiftCameraBackToDefault() {
        // After a one-second delay, the pivot eases back to identity; the timer grows by
        // deltaTime/5, so the blend takes about five seconds.
        yield return new WaitForSeconds(1f);
        float timer = 0f;
        Quaternion startRot = WalkControl.Instance.cameraPivot.rotation;
    	while(timer < 1.0f) {
			timer += Time.deltaTime / 5f;
			WalkControl.Instance.cameraPivot.rotation = Quaternion.Lerp(startRot, Quaternion.identity, timer);
			yield return null;
    	}
    }
    
    IEnumerator ExitWarp() {
        // Chooses the light from the system just entered: the sun light unless it is System X.
        var lightToFade = sunLight;
        if(systemType == WarpType.Standard || systemType == WarpType.EnemySystem) {
        } else {
            lightToFade = systemXLight;
        }
        // Raises the chosen light to intensity 8 over one second.
        StartCoroutine(FadeLight(lightToFade, 8f));
        warpCamera.GetComponent<Light>().enabled = false;
        warpParticles.Stop();
        wormholeLoop.Stop(-1f);
        wormholeLoop = null;

        float timer = 0f;
        var tunnelMat = tunnelParticles.GetComponent<Renderer>().material;

        float alpha = 1.0f;
        while(timer < 5.0f) {
            // Alpha falls linearly from 1 to 0 over five seconds; at 2.5 s it is 0.5.
            alpha = Mathf.Lerp(1f, 0f, (timer)/ 5.0f);
            tunnelMat.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, alpha));
            timer += Time.deltaTime;
            yield return null;
        }

        titleOverlay.GetComponent<UIAnimator>().Disable();
        outerFrame.GetComponent<UIAnimator>().Enable();
        MusicManager.Instance.StopWarp();
        ambientParticles.Play();
        warpCamera.enabled = false;
        isWarping = false;

        // Runs on the first standard warp only. It shows the hint if fewer than 3 story segments
        // are collected and sets ReturnGame so later start-ups skip the intro.
        if(isFirstWarp && systemType == WarpType.Standard) {
            if (SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected) < 3) {
                NotificationUIManager.Instance.ShowNotification(Localization.GetString(NotificationUIManager.Instance.findClosestTut.tag), 3.0f, PlatformManager.GenericButtonType.RSClick, string.Empty);
            }
            isFirstWarp = false;
            SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.ReturnGame, true);
        }
        // Every completed warp counts a visited system and resets stardust before the save is
        // written.
        StatsManager.Instance.IncrementStat(StatsManager.StatType.SystemsVisited);
        AsteroidGenerator.Instance.ResetStardust();
        SaveGameManager.Instance.UpdateSaveFile();

    	if(systemType == WarpType.SystemX) {
    		MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_SecretSystemReached, false);
    	}
    }

    /// <summary>
    /// A point is rejected if any collider within 300 units belongs to a PlanetoidSetup hierarchy;
    /// other objects, such as wormholes, do not block it.
    /// </summary>
    bool CheckPlanetSpawnPointAvailable(Vector3 spawnPoint) {
        var planetsWithinRange = Physics.OverlapSphere(spawnPoint, 300f);
        foreach(var c in planetsWithinRange) {
            var root = c.GetComponentInParent<PlanetoidSetup>();
            if (root != null) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Keeps drawing random points on a sphere of this radius around the origin, with no retry
    /// limit, until one passes the check.
    /// </summary>
    Vector3 GetOpenPlanetSpawnPoint(float distanceFromSun) {
        Vector3 startPos = UnityEngine.Random.onUnitSphere * distanceFromSun;
        while(!CheckPlanetSpawnPointAvailable(startPos)) {
            startPos = UnityEngine.Random.onUnitSphere * distanceFromSun;
        }
        return startPos;
    }

    public void NewSun() {
        var sunMat = sun.GetComponent<MeshRenderer>().material;
        // Hue is a random offset in -0.2..0.2 plus 0.1, wrapped into [0,1). A draw of -0.2 gives
        // -0.1, which wraps to 0.9, so hues cover 0.9..1 and 0..0.3.
        float sunHue = mod(UnityEngine.Random.Range(-0.2f, 0.2f) + 0.1f, 1f);
        Color color1 = ColorUtil.FromHSV(sunHue, 0.5f, 0.9f);
        Color color2 = ColorUtil.FromHSV(sunHue, 0.6f, 0.85f);
        Color sunCrackleColor = ColorUtil.FromHSV(sunHue, 0.7f, 0.9f);
        sunMat.SetColor("_Color", color1);
        sunMat.SetColor("_Color2", color2);
        sunMat.SetFloat("_Rate", UnityEngine.Random.Range(0.05f, 0.3f));
        sunMat.SetFloat("_Scale", UnityEngine.Random.Range(0.1f, 0.25f));
        foreach(var psys in sun.GetComponentsInChildren<ParticleSystem>()) {
            var sunPMain = psys.main;
            sunPMain.startColor = sunCrackleColor;
            // Tendril size scales with one modifier in 1..5; a modifier of 3 gives 0.15 to 0.3.
            // Speed is divided by the longest lifetime, so a lifetime of 0.5 with base 2 gives
            // speed 4.
            if(psys.gameObject.name == "Tendrils") {
                var psMain = psys.main;
                float modifier = UnityEngine.Random.Range(1f, 5f);
                psMain.startSize = new ParticleSystem.MinMaxCurve(0.05f * modifier, 0.1f * modifier);
                float lifetime = UnityEngine.Random.Range(0.5f, 1f);
                psMain.startLifetime = new ParticleSystem.MinMaxCurve(UnityEngine.Random.Range(0.1F, 0.4F), lifetime);
                psMain.startSpeed = UnityEngine.Random.Range(1.0f, 2.5f)/ lifetime;
                var psEmission = psys.emission;
                psEmission.rate = UnityEngine.Random.Range(30, 100);
                var psNoise = psys.noise;
                float str = UnityEngine.Random.Range(0f, 1f)/ lifetime;
                psNoise.strengthX = str;
                psNoise.strengthY = str;
                psNoise.frequency = UnityEngine.Random.Range(0f, 4f);
            }
            if(psys.gameObject.name == "SunCrackle") {
                var psMain = psys.main;
                psMain.startSize = UnityEngine.Random.Range(0.01f, 0.05f);
                psMain.startLifetime = new ParticleSystem.MinMaxCurve(UnityEngine.Random.Range(0.5f, 2f), 2f);
                var psEmission = psys.emission;
                psEmission.rate = UnityEngine.Random.Range(100, 300);
            }
        }
    }

    IEnumerator CreateNewSystem() {
        yield return new WaitForSeconds(0.5f);

        foreach (Transform child in transform) {
            if(child.gameObject != sun) {
                Destroy(child.gameObject);
            }
        }

        systemX.SetActive(false);
        // One random value sets both sun scale and, once three chapters are available, planet
        // count. A value of 0.5 gives scale 400 and (int)4.5 = 4 planets. With fewer chapters the
        // count is chapters plus 2, for example 2 with none.
        float systemScale = UnityEngine.Random.value;
        systemSunScale = Mathf.Lerp(300f, 500f, systemScale);
        sun.transform.localScale = Vector3.one * systemSunScale;
        int planetsToSpawn = 2;
        int chaptersAvailable = StoryManager.Instance.GetChaptersAvailable();

        if(chaptersAvailable >= 3) {
            planetsToSpawn = (int) Mathf.Lerp(3f, 6f, systemScale);
        } else {
            planetsToSpawn = chaptersAvailable + 2;
        }

        planetsInThisSystem = planetsToSpawn;
        planetsVisitedInThisSystem = 0;
        warpExitPending = true;
        systemBossDefeated = false;
        NewSun();

        waitingOnNewStars = true;
        StartCoroutine(BackgroundCamera.Instance.GenerateStarTexture());
        // The first orbit starts at the sun's scale and each later one lies 50 to 100 further out,
        // so orbitRadius, as a ratio to sun scale, is 1 for the first planet.
        float distanceFromSun = systemSunScale;
        // The boss planet is picked among the spawned planets but is only flagged once at least
        // one chapter is available.
        int bossPlanetIndex = UnityEngine.Random.Range(0, planetsToSpawn);
        
        for(int i = 0; i < planetsToSpawn; i++) {
            var planetPos = GetOpenPlanetSpawnPoint(distanceFromSun);
            var newPlanet = Instantiate(PlanetGenerator.Instance.planetPrefab, planetPos, UnityEngine.Random.rotation);
            float scaleModifier = UnityEngine.Random.Range(1.2f, 2f);
            newPlanet.transform.localScale *= scaleModifier;
            var planetSetup = newPlanet.GetComponent<PlanetoidSetup>();        
            // Until the first system is completed, every planet uses the non-combat type.
            if(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted)) {
                planetSetup.planetType = planetTypes[(UnityEngine.Random.Range(0, planetTypes.Length))];
            } else {
                planetSetup.planetType = nonCombatPlanet;
            }

            planetSetup.systemIndex = i;
            planetSetup.scaleModifier = scaleModifier;
            planetSetup.orbitRadius = distanceFromSun / systemSunScale;
            if(i == bossPlanetIndex && StoryManager.Instance.GetChaptersAvailable() >= 1) {
                planetSetup.bossPlanet = true;
            }
            yield return null;
            distanceFromSun += UnityEngine.Random.Range(50f, 100f);

            newPlanet.transform.parent = transform; //parent to warp to keep everything tidy
            // Each planet's setup is awaited, so planets are built one at a time and later spawn
            // checks see earlier planets.
            yield return StartCoroutine(planetSetup.SetupPlanet());
        }

        yield return StartCoroutine(BackgroundCamera.Instance.GenerateSkyTexture());
        //generate a couple of blackholes too
        int wormholeCount = 2;
        for(int i = 0; i < wormholeCount; i++) {
            var newWormhole = Instantiate(blackholePrefab);
            newWormhole.transform.position = GetOpenPlanetSpawnPoint(distanceFromSun);
            newWormhole.transform.parent = transform;
            var newWormMain = newWormhole.GetComponent<Wormhole>().ringFx.main;
            newWormMain.startColor = systemColour;

            if(i == 1) {
                newWormhole.GetComponent<Wormhole>().toEnemySystem = true;
            }
        }

        int spaceStationCount = 0;
        for(int i = 0; i < spaceStationCount; i++) {
            var station = Instantiate(spaceStationPrefab);
            station.transform.position = GetOpenPlanetSpawnPoint(distanceFromSun);
            station.transform.parent = transform;
        }

        // Asteroids are placed using the distance beyond the last planet.
        AsteroidGenerator.Instance.SpawnSystemAsteroids(distanceFromSun);
        WorldSpaceUIManager.Instance.SetupPlanetLabels();
        sun.SetActive(true);
        systemType = WarpType.Standard;

        // The exit waits until the star texture is done, even if the rest of the system is ready.
        while(waitingOnNewStars) {
            yield return null;
        }

        //fade up the sun and exit warp
        StartCoroutine(ExitWarp());
    }

    /// <summary>
    /// Sets every vertex colour, alpha included, to the same grey value. It writes through
    /// MeshFilter.mesh, so only this object's mesh instance changes.
    /// </summary>
    public static void RandomizeVertColours(GameObject toRandomize, float randomValue) {
        var mesh = toRandomize.GetComponent<MeshFilter>().mesh;
        var verts = mesh.vertices;
        var colors = new Color[verts.Length];
        for(int i = 0; i < colors.Length; i++) {
            colors[i] = new Color(randomValue, randomValue, randomValue, randomValue);
        }
        mesh.colors = colors;
    }

    /// <summary>
    /// Resets the local position, rotation and scale to identity.
    /// </summary>
    public static void ZeroOutTransform(Transform toZero) {
        toZero.transform.localPosition = Vector3.zero;
        toZero.transform.localRotation = Quaternion.identity;
        toZero.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Combines every child mesh, submesh by submesh, into a new object at the origin, using world
    /// matrices so the geometry keeps its world placement. When merging, one submesh remains and
    /// takes the first renderer's material. Otherwise materials are collected in renderer order to
    /// line up with the combined submeshes.
    /// </summary>
    public static GameObject BakedMesh(GameObject root, bool mergeSubmeshes = true, bool destroyOriginal = false) {

        var materials = new List<Material>();
        if (mergeSubmeshes)
        {
            materials.Add(root.GetComponentInChildren<MeshRenderer>().sharedMaterial);
        }
        else
        {
            materials = new List<Material>();
            var renderers = root.GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in renderers)
            {
                foreach (var material in renderer.sharedMaterials)
                {
                    materials.Add(material);
                }
            }
        }
        var filters = root.GetComponentsInChildren<MeshFilter>();
        var combine = new List<CombineInstance>();
       for (int i = 0; i < filters.Length; i++)
       {
           for (int s = 0; s < filters[i].sharedMesh.subMeshCount; s++)
           {
               combine.Add(new CombineInstance { mesh = filters[i].sharedMesh, subMeshIndex = s, transform = filters[i].transform.localToWorldMatrix });
           }
           // Each source object is deactivated, so only the combined copy stays visible.
           filters[i].gameObject.active = false;
       }
        var go = new GameObject(root.name + "_combined");
       var filter = go.AddComponent<MeshFilter>();
       filter.mesh = new Mesh();
       filter.GetComponent<MeshFilter>().mesh.CombineMeshes(combine.ToArray(), mergeSubmeshes);
       var renderer1 = go.AddComponent<MeshRenderer>();
        renderer1.sharedMaterials = materials.ToArray();
       go.SetActive(true);
       if (destroyOriginal)
       {
           Destroy(root);
       }
       return go;
    }

    public static Vector3 RandomVector3() {
    	return new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
    }

    public static Quaternion RandomRotation() {
    	return Quaternion.Euler(new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f)));
    }

    /// <summary>
    /// Blends from the light's current intensity to the target over fadeTimer seconds; Lerp clamps
    /// the final step to the target.
    /// </summary>
    IEnumerator FadeLight(Light light, float targetIntensity) {

			float fadeTimer = 1f;
			float timer = 0f;
			float startIntensity = light.intensity;
			while(timer < 1.0f) {
				timer += Time.deltaTime / fadeTimer;
				light.intensity = Mathf.Lerp(startIntensity, targetIntensity, timer);
				yield return null;
			}
    }

    /// <summary>
    /// Wraps negatives into [0,m): mod(-1,5) is (-1+5)%5 = 4.
    /// </summary>
    public static float mod(float x, float m) {
    	return (x%m + m)%m;
	}

	public static int mod(int x, int m) {
	    return (x%m + m)%m;
	}

	/// <summary>
	/// Compares exact components with no tolerance, unlike Unity's Vector3 equality operator.
	/// </summary>
	public static bool CompareVector3(Vector3 first, Vector3 second) {
		if(first.x != second.x) {
			return false;
		}
		if(first.y != second.y) {
			return false;
		}
		if(first.z != second.z) {
			return false;
		}
		return true;
	}
}
