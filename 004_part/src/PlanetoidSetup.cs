/*
 * Generates a procedural planet's appearance and contents, then shows or hides them as the player
 * moves and lands. SetupPlanet runs one fixed sequence: it builds the terrain and texture, then
 * SetupColours makes per-planet materials, then a chain of spawn coroutines places props on the
 * surface. Most of those coroutines share one pattern: SpawnPoint picks a random surface point by
 * raycast, CheckSpawnPointAvailability accepts or rejects it, and rejected points are redrawn up
 * to a cap, yielding a frame after every batch of retries. The shared local materials and meshes
 * made early are reused by every spawned object, and OnDestroy frees the assets that were created
 * at runtime. Once the configured flag is set, Update hides all children except
 * alwaysEnabledParent beyond visibleDistance and keeps the atmosphere facing the camera; the other
 * public methods handle landing, cratering, water-depth queries and checkpoint counting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlanetoidSetup : MonoBehaviour
{
	public int systemIndex;
	public bool hideByProximity = true;
	/// <summary>
	/// Distance from the player below which Update re-enables the planet's children; it also caps
	/// the distance used for the atmosphere alpha.
	/// </summary>
	private float visibleDistance = 200f;
	public float scaleModifier = 0f;
	public Color planetColour = default(Color);
	public Color conflictColour = default(Color);
	/// <summary>
	/// Eight hues near the complement of the main hue, filled by SetupColours; only index 0 is
	/// applied to the building and ship materials here.
	/// </summary>
	public Color[] buildingColours;
	public Color[] faunaColours;
	public Color[] skyColours;
	public Color32 waterColour;
	public float seaLevel = 0.5f;
	public Color monsterColour;
	/// <summary>
	/// Set in SetupColours and written to the monster material's _Color2.
	/// </summary>
	private Color monsterHighlight;
	public float monsterTintOffset;
	public Color buildingHighlight;
	public Color faunaHighlight;
	/// <summary>
	/// Only successful building placements count toward this, and it is the denominator of
	/// threatLevelModifier.
	/// </summary>
	public int buildingsSpawned = 0;
	public int buildingsDestroyed = 0;
	public ParticleSystem planetGlow;
	public ParticleSystem planetAtmosphere;
	public ParticleSystem asteroidBelt;
	public GameObject waterBody;
	public GameObject gasRing;
	public Material localBuildingMaterial;
	public Material localFaunaMaterial;
	public Material localCrystalMaterial;
	public Material localShipMaterial;
	public Material localMonsterMaterial;
	public Material localCloudMaterial;
	public Material localDomeMaterial;
	public Mesh localTankTop;
	public Mesh localTankBottom;
	public Mesh localTowerMesh;
	public Mesh localDroneMesh;
	public Mesh localShipMesh;
	public Mesh localCrystalMesh;
	/// <summary>
	/// Starts empty so the loop in OnDestroy has nothing to free if SpawnFoliage never ran;
	/// SpawnFoliage replaces it with five generated meshes.
	/// </summary>
	private Mesh[] localTreeMeshes = new Mesh[0];
	public bool battleStation;
	private FoliageGenerator.ShrubProperties shrubProperties;
	public Light spotLight;
	public Transform atmosphereRotator;
	public string planetName;
	/// <summary>
	/// Seeded as eight per building plus or minus up to 25, and reduced by eight for each destroyed
	/// building.
	/// </summary>
	private int planetPopulation = 0;
	/// <summary>
	/// Four hits mark a non-boss planet as explored.
	/// </summary>
	private int checkpointsHit = 0;
	public Texture2D planetTex;
	public AudioClip musicTrack;
	private int terrainCount;
	private int buildingCount = 0;
	private bool onDefensive;
	/// <summary>
	/// Number of failed placement retries a spawn coroutine allows before yielding a frame; the
	/// counter runs across all items in one coroutine, not per item.
	/// </summary>
	private int spawnChecksPerFrame = 50;
	private bool planetDestroyed;
	public float cloudHeight;
	/// <summary>
	/// Set only by the moon branch of SetupColours, which gives 1 to 3; SetupPlanet spawns this
	/// many moons.
	/// </summary>
	private int moonCount;
	/// <summary>
	/// Shared retry counter for the spawn loops; each item resets it before its own retry loop.
	/// </summary>
	private int spawnChecks;
	/// <summary>
	/// SpawnClouds divides this in place by four, so the value set before setup is four times the
	/// number of clouds spawned.
	/// </summary>
	public int cloudCount;
	/// <summary>
	/// Cached copies of Vector3.zero and Vector3.one, used in place of those properties throughout.
	/// </summary>
	private Vector3 vector3zero = Vector3.zero;
	private Vector3 vector3one = Vector3.one;
	private Transform player;
	private float distanceFromPlayer;
	/// <summary>
	/// Gates Update; both setup coroutines assign player just before setting this, so Update never
	/// reads an unassigned player.
	/// </summary>
	private bool configured = false;
	/// <summary>
	/// Records whether the children are currently active, so Update toggles them only when the
	/// distance threshold is crossed rather than every frame.
	/// </summary>
	private bool visible = false;
	public bool visited = false;
	public int visits = 0;
	public bool bossPlanet = false;
	public bool monsterDefeated = false;
	public PlanetType planetType;
	/// <summary>
	/// Child left active when the planet hides its contents; moons are parented under it so they
	/// stay visible from afar.
	/// </summary>
	public GameObject alwaysEnabledParent;

	private Transform mainCam;
	public Color32 shadowColour;
	public float threatLevelModifier = 0f;
	private Mesh gasRingMesh;
	private Texture2D rings;
	public bool exitCooldownActive = false;
	/// <summary>
	/// Counts completed landings on this planet; LandingComplete reads it before incrementing, so
	/// the first landing sees zero.
	/// </summary>
	private int visitedCount;
	/// <summary>
	/// Radius of the circle drawn by SetupOrbitTrace.
	/// </summary>
	public float orbitRadius;
	public LineRenderer line;

	private void Start()
	{
		// Cached for Update, which turns the atmosphere toward this camera every frame once
		// configured.
		mainCam = Camera.main.transform;
	}

	/// <summary>
	/// Light setup with no props: it builds terrain and texture, hides the water (_Water set to 2
	/// and water body scaled to zero), and makes the atmosphere fully transparent.
	/// </summary>
	public IEnumerator SetupDummyPlanet()
	{
		yield return StartCoroutine(GetComponent<TerrainDeformation>().ConfigurePlanetTerrain());
		planetTex = TextureGenerator.Instance.NewGeneratedTexture(0f);
		planetTex.name = "PlanetTexture";
		GetComponent<Renderer>().material.mainTexture = planetTex;
		GetComponent<Renderer>().material.SetFloat("_Water", 2f);
		waterBody.transform.localScale = Vector3.zero;
		planetAtmosphere.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0f));
		// Waits until the texture generator has finished rendering before the terrain helpers are
		// removed.
		while (TextureGenerator.Instance.waitingForRender)
		{
			yield return null;
		}

		// Deformer and checkpoint children exist only while the terrain is built; a dummy planet
		// keeps neither.
		foreach (Deformer deformer in GetComponentsInChildren<Deformer>())
		{
			Destroy(deformer.gameObject);
		}
		foreach (PlanetCheckpoint cp in GetComponentsInChildren<PlanetCheckpoint>())
		{
			Destroy(cp.gameObject);
		}

		yield return null;
		player = WalkControl.Instance.hips.transform;
		configured = true;
	}

	/// <summary>
	/// Full planet build; each later step depends on the earlier ones, so keep the order when
	/// adding steps.
	/// </summary>
	public IEnumerator SetupPlanet()
	{
		yield return null;
		musicTrack = MusicManager.Instance.GetNewTrack();
		// Terrain has to exist before any spawn step, because SpawnPoint raycasts onto the
		// deformed surface and CheckSpawnPointAvailability reads the Deformer children's terrain
		// types.
		yield return StartCoroutine(GetComponent<TerrainDeformation>().ConfigurePlanetTerrain());
		// Faces the world origin; SetupColours later turns the planet toward the sun's actual
		// position.
		transform.forward = Vector3.zero - transform.position;
		BuildingManager.Instance.activeBuildingIndex = UnityEngine.Random.Range(0, BuildingManager.Instance.buildingParts.Count);
		planetTex = TextureGenerator.Instance.NewGeneratedTexture(0f);
		planetTex.name = "PlanetTexture";
		// The texture must be assigned before SetupColours, which copies this material's
		// mainTexture into the crystal and water materials.
		GetComponent<Renderer>().material.mainTexture = planetTex;
		yield return StartCoroutine(SetupColours());
		// Meshes picked once here are shared by every tank, snare, tower and drone on this planet;
		// int Random.Range excludes its upper bound, so every index is valid.
		localTankTop = SpaceshipGenerator.Instance.tankTops[UnityEngine.Random.Range(0, SpaceshipGenerator.Instance.tankTops.Length)];
		localTankBottom = SpaceshipGenerator.Instance.tankBottoms[UnityEngine.Random.Range(0, SpaceshipGenerator.Instance.tankBottoms.Length)];
		localTowerMesh = SpaceshipGenerator.Instance.towerMeshes[UnityEngine.Random.Range(0, SpaceshipGenerator.Instance.towerMeshes.Length)];
		localDroneMesh = SpaceshipGenerator.Instance.droneMeshes[UnityEngine.Random.Range(0, SpaceshipGenerator.Instance.droneMeshes.Length)];
		localShipMesh = SpaceshipGenerator.Instance.GeneratedSpaceShip();

		// The train track is laid before any props, so the props avoid it; availability checks
		// ignore colliders whose name contains "Track".
		if (planetType.hasTrain)
		{
			TrainManager.Instance.MakeTrainTrack(gameObject);
		}
		if (GetComponent<TerrainDeformation>().terrainStyle == TerrainDeformation.TerrainStyle.Oceanic)
		{
			yield return StartCoroutine(SpawnBoats());
		}
		// Each spawn step leaves colliders that make later steps reject overlapping points, so
		// earlier steps get first pick of open ground.
		yield return StartCoroutine(SpawnCrystals());
		yield return StartCoroutine(SpawnPartLocators());
		yield return StartCoroutine(SpawnTurrets());
		yield return StartCoroutine(SpawnDomes());
		yield return StartCoroutine(SpawnBoulders());
		// Must be set before SpawnFoliage, which builds its tree meshes from these properties.
		shrubProperties = FoliageGenerator.Instance.RandomShrubProperties();
		yield return StartCoroutine(SpawnFoliage());
		PlanetGenerator.Instance.activePlanets.Add(gameObject);

		SpawnMonster();

		// Range excludes buildingMax, so the count runs from buildingMin to buildingMax - 1; with
		// 20 buildings the population starts between 135 and 174.
		buildingCount = UnityEngine.Random.Range(planetType.buildingMin, planetType.buildingMax);
		planetPopulation = buildingCount * 8 + UnityEngine.Random.Range(-25, 25);
		yield return StartCoroutine(SpawnBuildings());
		yield return StartCoroutine(SpawnTowers());
		yield return StartCoroutine(SpawnLightTowers());
		yield return StartCoroutine(SpawnSnares());
		// Integer division gives one escape pod per ten buildings; 25 buildings give 2 pods and
		// fewer than 10 give none.
		yield return StartCoroutine(SpawnEscapePods(buildingCount / 10));
		yield return StartCoroutine(SpawnDefenseShips());
		if (GetComponent<TerrainDeformation>().terrainStyle != TerrainDeformation.TerrainStyle.Oceanic)
		{
			int tankCount = UnityEngine.Random.Range(planetType.tankMinCount, planetType.tankMaxCount);
			yield return StartCoroutine(SpawnTanks(tankCount));
		}
		int droneCount = UnityEngine.Random.Range(planetType.droneMinCount, planetType.droneMaxCount);
		// Drones are placed without availability checks, so this call completes without yielding.
		SpawnDrones(droneCount);
		yield return StartCoroutine(SpawnMines());

		// moonCount was set by SetupColours and stays zero unless the moon branch ran.
		for (int x = 0; x < moonCount; x++)
		{
			SpawnMoon();
		}
		yield return StartCoroutine(SpawnClouds());
		player = WalkControl.Instance.hips.transform;

		if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
		{
			TrySpawnHeroOpportunity();
		}

		// Set before the cleanup below; the children are already disabled and visible is false, so
		// Update re-enables them on approach.
		configured = true;

		// Deformers are only needed while placing props, so they are removed once every spawn step
		// has finished.
		foreach (Deformer deformer in GetComponentsInChildren<Deformer>())
		{
			Destroy(deformer.gameObject);
		}
		// Every child except alwaysEnabledParent starts hidden, including the monster spawned
		// above.
		foreach (Transform t in transform)
		{
			if (t.gameObject != alwaysEnabledParent)
			{
				t.gameObject.SetActive(false);
			}
		}

		// City and forest bubbles only guide placement; with the spawning done, any collider whose
		// name contains "Bubble" is removed.
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			if (collider.gameObject.name.Contains("Bubble"))
			{
				Destroy(collider.gameObject);
			}
		}

		while (TextureGenerator.Instance.waitingForRender)
		{
			yield return null;
		}
		// SystemManager counts configured planets, so this is only incremented after the texture
		// render has finished.
		SystemManager.Instance.planetsConfigured++;
	}

	/// <summary>
	/// Picks a random point on a sphere 1.5 times the planet's radius (half of localScale.x) and
	/// casts 50 units inward against the planet layer. For a scale of 40, the ray starts 30 units
	/// from the centre, so it reaches the surface at about 20. A miss returns Vector3.zero.
	/// </summary>
	public Vector3 SpawnPoint()
	{
		Vector3 spawnPoint;
		spawnPoint = base.transform.position + UnityEngine.Random.onUnitSphere * (base.gameObject.transform.localScale.x / 2f * 1.5f);
		Vector3 spawnDir = spawnPoint - base.transform.position;
		Vector3 hitPoint = vector3zero;
		RaycastHit hit;
		if (Physics.Raycast(spawnPoint, -spawnDir, out hit, 50f, (int)WalkControl.Instance.planetLayer))
		{
			hitPoint = hit.point;
		}
		return hitPoint;
	}

	/// <summary>
	/// Unlike SpawnPoint, this casts no ray: it returns a point at the nominal radius plus
	/// heightAboveSeaLevel along the outward direction, ignoring terrain height.
	/// </summary>
	public Vector3 SpawnPointFloating(float heightAboveSeaLevel)
	{
		Vector3 spawnPoint;
		spawnPoint = transform.position + UnityEngine.Random.onUnitSphere * (transform.localScale.x / 2f);
		spawnPoint += ((spawnPoint - transform.position).normalized * heightAboveSeaLevel);
		return spawnPoint;
	}

	private void Update()
	{
		if (configured)
		{
			// While the player is landed here, the atmosphere copies the camera's rotation, turned
			// 180 degrees about Y, instead of looking at it.
			if (WalkControl.Instance.landedPlanet && WalkControl.Instance.landedPlanet == gameObject)
			{
				atmosphereRotator.rotation = mainCam.rotation * Quaternion.Euler(0f, 180f, 0f);
			}
			else
			{
				atmosphereRotator.LookAt(mainCam.position);
				distanceFromPlayer = Vector3.Distance(player.position, transform.position);
				// The distance is clamped to visibleDistance, so the alpha below is (d - 100) /
				// 200: d = 150 gives 0.25, and any distance of 200 or more gives 0.5.
				distanceFromPlayer = Mathf.Min(visibleDistance, distanceFromPlayer);
				float lerped = (distanceFromPlayer - 100f) / visibleDistance;
				planetAtmosphere.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, lerped));
				if (hideByProximity)
				{
					// Because of the clamp, a clamped distance equal to visibleDistance means the
					// player is at or beyond it, and this takes the hide branch.
					if (distanceFromPlayer < visibleDistance)
					{
						if (!visible)
						{
							foreach (Transform t in transform)
							{
								// Children holding a Monster are skipped, so the monster stays as
								// LandingComplete or ShatterPlanet last left it.
								if (!t.GetComponent<Monster>()) t.gameObject.SetActive(true);
							}
							GetComponent<PlanetUpdateManager>().enabled = true;
							visible = true;
						}
					}
					else
					{
						if (visible)
						{
							foreach (Transform t in transform)
							{
								// alwaysEnabledParent and its moons are never disabled here.
								if (t.gameObject != alwaysEnabledParent)
								{
									t.gameObject.SetActive(false);
								}
							}
							visible = false;
							GetComponent<PlanetUpdateManager>().enabled = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Places three fuel cells 3 units above the nominal surface, redrawing each one until it is at
	/// least 15 units from the player's head; enemy homeworld planets get none.
	/// </summary>
	public void SpawnFuelCells()
	{
		if (GetComponent<EnemyHomeworld>())
		{
			return;
		}

		Vector3 playerPos = WalkControl.Instance.head.transform.position;
		for (int i = 0; i < 3; i++)
		{
			float minDist = 15f;
			Vector3 cellPoint = SpawnPointFloating(3f);
			float dist = Vector3.Distance(cellPoint, playerPos);
			while (dist < minDist)
			{
				cellPoint = SpawnPointFloating(3f);
				dist = Vector3.Distance(cellPoint, playerPos);
			}
			GameObject newFuel = Instantiate(PlanetGenerator.Instance.fuelPrefab);
			newFuel.transform.position = cellPoint;
			// Up points away from the planet's centre, so the cell stands upright on the sphere.
			newFuel.transform.up = newFuel.transform.position - transform.position;
			newFuel.transform.parent = transform;
		}
	}

	/// <summary>
	/// Derives the whole palette from one random hue, saturation and lightness, then creates
	/// per-planet material copies so that changing their colours leaves the shared default
	/// materials untouched.
	/// </summary>
	private IEnumerator SetupColours()
	{
		float mainHue = UnityEngine.Random.Range(0f, 1f);
		float mainSaturation = UnityEngine.Random.Range(0.4f, 0.75f);
		float mainLightness = UnityEngine.Random.Range(0.5f, 0.75f);
		// Range(0, 10) returns 0 to 9, so this is true for 6 to 9, four draws in ten.
		bool offsetForward = UnityEngine.Random.Range(0, 10) > 5;
		float hueOffset = (offsetForward) ? 1.2f : 0.2f;


		Color32 mainColour = ColorUtil.FromHSV(mainHue, mainSaturation, mainLightness);
		// The complementary hue, wrapped into 0..1: a main hue of 0.7 gives 0.2.
		conflictColour = ColorUtil.FromHSV(SystemManager.mod(mainHue + 0.5f, 1f), mainSaturation, mainLightness);
		Color32 highlightColour = ColorUtil.FromHSV(mainHue, mainSaturation, mainLightness + 0.2f);
		// Lightness 0.05 makes a near-black of the main hue; it is reused as the _Color1 shadow on
		// most materials.
		shadowColour = ColorUtil.FromHSV(mainHue, mainSaturation, 0.05f);

		buildingColours = new Color[8];
		for (int i = 0; i < buildingColours.Length; i++)
		{
			// Each building hue falls within 0.1 of the complement, with its own lightness jitter
			// of up to 0.1 either way.
			buildingColours[i] = ColorUtil.FromHSV(SystemManager.mod(mainHue + 0.5f + UnityEngine.Random.Range(-0.1f, 0.1f), 1f), mainSaturation - 0.1f, mainLightness + UnityEngine.Random.Range(-0.1f, 0.1f));
		}
		buildingHighlight = ColorUtil.FromHSV(SystemManager.mod(mainHue + 0.5f, 1f), mainSaturation - 0.1f, mainLightness + 0.25f);
		Color32 buildingShadow = shadowColour;
		// Each material below follows one convention: color is the base, _Color2 the highlight,
		// _Color1 the shadow.
		localBuildingMaterial = new Material(BuildingManager.Instance.defaultBuildingMaterial);
		localBuildingMaterial.color = buildingColours[0];
		localBuildingMaterial.SetColor("_Color2", buildingHighlight);
		localBuildingMaterial.SetColor("_Color1", buildingShadow);
		localBuildingMaterial.mainTexture = BuildingManager.Instance.NewWindowTexture();

		localDomeMaterial = new Material(BuildingManager.Instance.defaultBuildingMaterial);
		localDomeMaterial.SetColor("_Color1", shadowColour);

		localShipMaterial = new Material(SpaceshipGenerator.Instance.defaultShipMaterial);
		localShipMaterial.color = buildingColours[0];
		localShipMaterial.SetColor("_Color2", buildingHighlight);
		localShipMaterial.SetColor("_Color1", buildingShadow);
		Color32 skyColour = ColorUtil.FromHSV(SystemManager.mod(mainHue + hueOffset, 1f), mainSaturation, mainLightness - 0.3f);

		faunaColours = new Color[8];
		for (int i = 0; i < faunaColours.Length; i++)
		{
			float hue = SystemManager.mod(mainHue + UnityEngine.Random.Range(-0.1f, 0.1f), 1f);
			faunaColours[i] = ColorUtil.FromHSV(hue, mainSaturation, mainLightness);
		}
		faunaHighlight = ColorUtil.FromHSV(mainHue, mainSaturation + 0.2f, mainLightness + 0.1f);
		Color32 faunaShadow = shadowColour;
		localFaunaMaterial = new Material(FoliageGenerator.Instance.defaultFaunaMaterial);
		localFaunaMaterial.color = faunaColours[0];
		localFaunaMaterial.SetColor("_Color2", faunaHighlight);
		localFaunaMaterial.SetColor("_Color1", faunaShadow);

		Color crystalColour = ColorUtil.FromHSV(mainHue, mainSaturation + 0.1f, mainLightness + 0.1f);
		Color crystalHighlight = ColorUtil.FromHSV(mainHue, mainSaturation + 0.1f, mainLightness + 0.2f);
		Color crystalShadow = shadowColour;
		localCrystalMaterial = new Material(CrystalGenerator.Instance.defaultCrystalMaterial);
		localCrystalMaterial.color = crystalColour;
		localCrystalMaterial.SetColor("_Color2", crystalHighlight);
		localCrystalMaterial.SetColor("_Color1", crystalShadow);
		// Reuses the planet texture assigned in SetupPlanet, which is why SetupPlanet assigns it
		// before calling this coroutine.
		localCrystalMaterial.mainTexture = GetComponent<Renderer>().material.mainTexture;

		// Stored on the field so monster code can read the same hue that is written to _HueOffset.
		monsterTintOffset = SystemManager.mod(mainHue + UnityEngine.Random.Range(-0.1f, 0.1f), 1f);
		monsterColour = ColorUtil.FromHSV(monsterTintOffset, 1f, 0.6f);

		monsterHighlight = ColorUtil.FromHSV(SystemManager.mod(mainHue + UnityEngine.Random.Range(-0.1f, 0.1f), 1f), mainSaturation - 0.3f, 0.8f);
		localMonsterMaterial = new Material(MonsterGenerator.Instance.defaultMonsterMaterial);
		localMonsterMaterial.color = monsterColour;
		localMonsterMaterial.SetColor("_Color2", monsterHighlight);
		localMonsterMaterial.SetFloat("_HueOffset", monsterTintOffset);

		float waterOffset = UnityEngine.Random.Range(0.1f, 0.2f);
		// The water hue moves 0.1 to 0.2 away from the main hue, in the direction chosen by
		// offsetForward.
		waterOffset *= (offsetForward) ? 1f : -1f;
		waterColour = ColorUtil.FromHSV(SystemManager.mod(mainHue + waterOffset, 1f), mainSaturation, mainLightness - 0.1f);
		// With mainLightness in 0.5 to 0.75, (L - 0.5) / 2 ranges from 0 to 0.125, and the clamp
		// raises anything below 0.1 to 0.1; L = 0.74 gives 0.12.
		Color32 waterDarkColour = ColorUtil.FromHSV(SystemManager.mod(mainHue + waterOffset, 1f), mainSaturation - 0.2f, Mathf.Clamp((mainLightness - 0.5f) / 2, 0.1f, 0.3f));

        // colNum is 1 to 30; the loop left-pads it to two digits, so 7 gives "Planet07" and 23
        // gives "Planet23".
        int colNum = UnityEngine.Random.Range(1, 31);
		string texName = "Planet";
		int zerosToAdd = (2 - colNum.ToString().Length);
		for (int i = 0; i < zerosToAdd; i++)
		{
			texName += "0";
		}
		texName += colNum.ToString();
		planetColour = mainColour;
		GetComponent<Renderer>().material.color = planetColour;
		GetComponent<Renderer>().material.SetColor("_Color2", highlightColour);
		GetComponent<Renderer>().material.SetColor("_Color1", shadowColour);

		TerrainDeformation td = GetComponent<TerrainDeformation>();
		// Desert planets hide the water in the same way SetupDummyPlanet does.
		if (td.terrainStyle == TerrainDeformation.TerrainStyle.Desert)
		{
			GetComponent<Renderer>().material.SetFloat("_Water", 2f);
			waterBody.transform.localScale = Vector3.zero;
		}

		float distFromSun = Vector3.Distance(transform.position, Vector3.zero);
		// Only these three terrain styles become icy, and only when they lie more than 700 units
		// from the world origin.
		if (td.terrainStyle == TerrainDeformation.TerrainStyle.Mountainous
			|| td.terrainStyle == TerrainDeformation.TerrainStyle.Average
			|| td.terrainStyle == TerrainDeformation.TerrainStyle.FreshWater)
		{
			float iceDist = 700f;
			if (distFromSun > iceDist)
			{
				Debug.Log("This is an ice planet now");
				float iceHeight = 8.15f;
				GetComponent<Renderer>().material.SetFloat("_SnowLevel", iceHeight);
			}
		}

		foreach (ParticleSystem particle in planetAtmosphere.GetComponentsInChildren<ParticleSystem>())
		{
			ParticleSystem.MainModule atmosphereMain = particle.main;
			atmosphereMain.startColor = planetColour;
		}
		// The atmosphere is cleared, then after a frame pre-simulated for 10 seconds so it appears
		// already filled in when it starts playing.
		planetAtmosphere.Clear();

		yield return new WaitForEndOfFrame();
		planetAtmosphere.Simulate(10f);
		planetAtmosphere.Play();
		yield return new WaitForEndOfFrame();

		// Reading .material creates an instance for the first renderer; the loop then assigns that
		// one instance as the shared material of every mesh under the rotator.
		Material atmosphereMat = atmosphereRotator.GetComponentInChildren<MeshRenderer>().material;
		atmosphereMat.color = new Color(planetColour.r, planetColour.g, planetColour.b, 0.2f);
		atmosphereMat.SetColor("_Tint", new Color(planetColour.r, planetColour.g, planetColour.b, 0.05f));
		foreach (MeshRenderer r in atmosphereRotator.GetComponentsInChildren<MeshRenderer>())
		{
			r.sharedMaterial = atmosphereMat;
		}
		skyColours = new Color[] { skyColour };

		// One roll picks a single decoration: below 0.3 an asteroid belt (30%), below 0.8 moons
		// (50%), otherwise a gas ring (20%).
		float planetDecorationValue = UnityEngine.Random.value;
		if (planetDecorationValue < 0.3)
		{
			asteroidBelt.GetComponent<Renderer>().material = localCrystalMaterial;
			asteroidBelt.GetComponent<Renderer>().material.SetFloat("_Outline", 0.05f);
			// The burst size is 0 for values up to 0.3, 100 up to 0.6, 200 up to 0.9 and 300 above
			// that, all emitted at time zero.
			int bursts = 0;
			float burstVal = UnityEngine.Random.value;
			if (burstVal > 0.3f)
			{
				bursts += 100;
			}
			if (burstVal > 0.6f)
			{
				bursts += 100;
			}
			if (burstVal > 0.9)
			{
				bursts += 100;
			}
			ParticleSystem.EmissionModule asteroidEmit = asteroidBelt.emission;
			ParticleSystem.Burst asteroidBurst = new ParticleSystem.Burst(0f, (short)bursts);
			asteroidEmit.SetBursts(new ParticleSystem.Burst[] { asteroidBurst });
			ParticleSystem.SizeOverLifetimeModule sol = asteroidBelt.sizeOverLifetime;
			sol.size = new ParticleSystem.MinMaxCurve(UnityEngine.Random.Range(0.01f, 0.3f), UnityEngine.Random.Range(0.3f, 0.1f));
			asteroidBelt.Play();
		}
		else if (planetDecorationValue < 0.8)
		{
			// One moon is guaranteed, a second above 0.85 and a third above 0.98, so three moons
			// come up about 2% of the time.
			moonCount++;
			float moonValue = UnityEngine.Random.value;
			if (moonValue > 0.85f)
			{
				moonCount += 1;
			}
			if (moonValue > 0.98)
			{
				moonCount += 1;
			}
		}
		else
		{
			gasRing.SetActive(true);
			// The gas ring takes the water hue, with lightness 0.1 darker for its base and 0.1
			// lighter for its highlight.
			Color gasColour = ColorUtil.FromHSV(SystemManager.mod(mainHue + waterOffset, 1f), mainSaturation, mainLightness - 0.1f);
			Color gasHighlight = ColorUtil.FromHSV(SystemManager.mod(mainHue + waterOffset, 1f), mainSaturation, mainLightness + 0.1f);
			Color gasShadow = shadowColour;
			gasRing.GetComponent<Renderer>().material.color = gasColour;
			gasRing.GetComponent<Renderer>().material.SetColor("_Color2", gasHighlight);
			gasRing.GetComponent<Renderer>().material.SetColor("_Color1", gasShadow);
			SetupRing();
		}
		// The water shader samples the planet texture through _ColorControl.
		waterBody.GetComponent<Renderer>().material.SetTexture("_ColorControl", GetComponent<Renderer>().material.mainTexture);
		waterBody.GetComponent<Renderer>().material.SetColor("_HighlightColor", waterColour);
		waterBody.GetComponent<Renderer>().material.SetColor("_MainColor", waterDarkColour);

		localCloudMaterial = new Material(PlanetGenerator.Instance.defaultCloudMaterial);
		localCloudMaterial.SetColor("_Color2", waterColour);
		localCloudMaterial.SetColor("_Color1", waterDarkColour);
		localCloudMaterial.color = waterColour;

		// Points the planet's forward axis at the sun.
		transform.forward = -(transform.position - SystemManager.Instance.sun.transform.position);
	}

	/// <summary>
	/// Pushes the ring mesh's outer rim out by 1 to 1.2 times. Vertices that share a position are
	/// grouped first, and every member of a group receives the same moved position, so copies split
	/// at seams stay joined.
	/// </summary>
	private void SetupRing()
	{
		float ringSize = UnityEngine.Random.Range(1f, 1.2f);
		// Reading .mesh creates a per-object mesh copy; OnDestroy destroys it through gasRingMesh.
		gasRingMesh = gasRing.GetComponent<MeshFilter>().mesh;
		Vector3[] remVertices = gasRingMesh.vertices;
		TerrainDeformation.SharedVertices[] remShared = new TerrainDeformation.SharedVertices[remVertices.Length];
		for (int i = 0; i < remVertices.Length; i++)
		{
			remShared[i] = new TerrainDeformation.SharedVertices();
		}
		HashSet<TerrainDeformation.SharedVertices> sharedVerticeSet = new HashSet<TerrainDeformation.SharedVertices>();
		float maxDist = 0f;
		int remShCount = 0;
		// Linear search over the groups found so far, so the cost grows with the square of the
		// vertex count. maxDist tracks the farthest vertex from the mesh origin.
		for (int v = 0; v < remVertices.Length; v++)
		{
			TerrainDeformation.SharedVertices thisShare = null;
			for (int s = 0; s < remShCount; s++)
			{
				if (SystemManager.CompareVector3(remShared[s].sharedPosition, remVertices[v]))
				{
					thisShare = remShared[s];
					break;
				}
			}
			if (thisShare == null)
			{
				thisShare = new TerrainDeformation.SharedVertices();
				thisShare.sharedPosition = remVertices[v];
				remShCount++;
			}
			thisShare.indexes.Add(v);
			if (!sharedVerticeSet.Contains(thisShare))
			{
				sharedVerticeSet.Add(thisShare);
				// A new group is stored at the next free slot; the array is trimmed to remShCount
				// after the loop.
				remShared[remShCount - 1] = thisShare;
			}
			float dist = Vector3.Distance(remVertices[v], vector3zero);
			if (maxDist < dist)
			{
				maxDist = dist;
			}
		}
		Array.Resize(ref remShared, remShCount);

		for (int s = 0; s < remShared.Length; s++)
		{
			float dist = Vector3.Distance(remShared[s].sharedPosition, vector3zero);
			// Groups within 0.02 of the maximum radius count as the outer rim; every other group
			// keeps its position, so only the ring's outer edge widens.
			if (Mathf.Abs(dist - maxDist) < 0.02f)
			{
				remShared[s].sharedPosition = remShared[s].sharedPosition * ringSize;
			}
			foreach (int i in remShared[s].indexes)
			{
				remVertices[i] = remShared[s].sharedPosition;
			}
		}
		gasRingMesh.vertices = remVertices.ToArray();
		gasRingMesh.RecalculateNormals();
		// An 8 by 8 texture in which each row gets one random grey, giving the ring its bands;
		// OnDestroy frees it.
		rings = new Texture2D(8, 8);
		rings.name = "GasRingTex";
		int ringBits = UnityEngine.Random.Range(2, 6);
		Color newColour = Color.blue;
		int bitSize = rings.height / ringBits;
		for (int n = 0; n < rings.height; n++)
		{
			newColour = ColorUtil.FromHSV(0f, 0f, UnityEngine.Random.Range(0f, 1f));
			for (int nn = 0; nn < rings.width; nn++)
			{
				rings.SetPixel(nn, n, newColour);
			}
		}
		rings.Apply();
		gasRing.GetComponent<MeshRenderer>().material.mainTexture = rings;
		gasRing.transform.localRotation = SystemManager.RandomRotation();
	}

	private void SpawnMoon()
	{
		GameObject moon = Instantiate(PlanetGenerator.Instance.moonPrefab);
		// The moon prefab's scale varies by up to 20% either way, and it is placed at an offset
		// proportional to the planet's scale.
		moon.transform.localScale = moon.transform.localScale * UnityEngine.Random.Range(0.8f, 1.2f);
		moon.transform.position = transform.position + transform.localScale.x * SystemManager.RandomVector3();
		moon.GetComponent<Moon>().parentPlanet = transform;
		// Parented under alwaysEnabledParent, so proximity hiding never disables moons.
		moon.transform.parent = alwaysEnabledParent.transform;
	}

	private IEnumerator SpawnClouds()
	{
		cloudHeight = UnityEngine.Random.Range(0.3f, 1f);
		// Integer division: a cloudCount of 10 becomes 2.
		cloudCount = cloudCount / 4;
		for (int i = 0; i < cloudCount; i++)
		{
			Vector3 cloudPoint = SpawnPointFloating(UnityEngine.Random.Range(3f, 4f));
			// Each cloud hangs under a parent oriented outward from the planet; ZeroOutTransform
			// makes the cloud take that orientation.
			GameObject cloudParent = new GameObject("CloudParent");
			cloudParent.transform.position = cloudPoint;
			cloudParent.transform.up = cloudParent.transform.position - transform.position;
			GameObject newCloud = Instantiate(PlanetGenerator.Instance.cloudPrefab);
			newCloud.transform.parent = cloudParent.transform;
			SystemManager.ZeroOutTransform(newCloud.transform);
			cloudParent.transform.parent = transform;
			Renderer[] renders = newCloud.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renders)
			{
				r.sharedMaterial = localCloudMaterial;
			}
		}
		yield return null;
	}

	/// <summary>
	/// Updates the destruction counts; 3 buildings destroyed out of 12 spawned gives a
	/// threatLevelModifier of 0.25.
	/// </summary>
	public void BuildingDestroyed()
	{
		GetComponent<PlanetContext>().BuildingDestroyed();
		buildingsDestroyed++;
		threatLevelModifier = (float)buildingsDestroyed / (float)buildingsSpawned;
		planetPopulation -= 8;
	}

	/// <summary>
	/// Accepts a point when nothing in a checkSize sphere blocks it. Any collider outside the
	/// allowed list (Planet or Water tag, bubbles, camera clipper, track, checkpoint, deformer)
	/// rejects the point, as do mountain-like deformers unless mountains is set, water-like
	/// deformers unless water is set, and volcanoes in every case.
	/// </summary>
	public bool CheckSpawnPointAvailability(Vector3 spawnPoint, bool mountains = false, bool city = false, bool forest = false, float checkSize = 0.75f, bool water = false)
	{
		Collider[] nearby = Physics.OverlapSphere(spawnPoint, checkSize);
		bool foundCity = false;
		bool foundForest = false;
		foreach (Collider c in nearby)
		{
			// Colliders on objects carrying BuildingBase are skipped entirely, including for the
			// bubble and deformer checks.
			if (c.GetComponent<BuildingBase>() == null)
			{
				string nearbyName = c.gameObject.name;
				// The bubbles are triggers, so finding them depends on the overlap query reporting
				// trigger colliders.
				if (nearbyName == "CityBubble")
				{
					foundCity = true;
				}
				if (nearbyName == "ForestBubble")
				{
					foundForest = true;
				}

				if (c.gameObject.tag != "Planet" && c.gameObject.tag != "Water"
					&& nearbyName != "CityBubble" && nearbyName != "ForestBubble" && nearbyName != "CameraClipper" && !nearbyName.Contains("Track") && nearbyName != "Checkpoint" && nearbyName != "Deformer")
				{
					return false;
				}
				Deformer thisDeformer = c.GetComponent<Deformer>();
				if (thisDeformer != null)
				{
					if ((thisDeformer.terrainType == Deformer.TerrainType.Mountain && !mountains)
						|| (thisDeformer.terrainType == Deformer.TerrainType.Gully && !mountains)
						|| (thisDeformer.terrainType == Deformer.TerrainType.Hills && !mountains)
						|| (thisDeformer.terrainType == Deformer.TerrainType.SuperMountain && !mountains))
					{
						return false;
					}
					if ((thisDeformer.terrainType == Deformer.TerrainType.Water && !water)
						|| (thisDeformer.terrainType == Deformer.TerrainType.River && !water)
						|| (thisDeformer.terrainType == Deformer.TerrainType.Potholes && !water))
					{
						return false;
					}

					if (thisDeformer.terrainType == Deformer.TerrainType.Volcano)
					{
						return false;
					}
				}
			}
		}

		// When a city or forest is required, the point must also lie inside a bubble of that kind.
		if (!foundCity && city) return false;
		if (!foundForest && forest) return false;
		return true;
	}

	/// <summary>
	/// Run as a coroutine; the flag stays set for two seconds of scaled time.
	/// </summary>
	public IEnumerator ExitCooldown()
	{
		exitCooldownActive = true;
		yield return new WaitForSeconds(2f);
		exitCooldownActive = false;
	}

	public void LandingComplete()
	{
		// Runs when the player lands here.
		AsteroidGenerator.Instance.LockAsteroidPhysics(true);
		// Fuel cells spawn if there is no initial planet, or if there is one and this planet was
		// landed on before. A first landing while an initial planet exists instead fills the fuel
		// automatically, once the tutorial is complete.
		if (SystemManager.Instance.initPlanet && visitedCount > 0 || SystemManager.Instance.initPlanet == null)
		{
			SpawnFuelCells();
		}
		else if (SystemManager.Instance.initPlanet && SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.TutorialComplete))
		{
			ResourceManager.Instance.AutoFillFuel();
		}
		planetAtmosphere.Stop();
		if (!visited)
		{
			// The result of NewPlanetVisited decides bossPlanet only when no story chapters are
			// available; otherwise the planet is registered and bossPlanet stays as it was.
			if (StoryManager.Instance.GetChaptersAvailable() == 0)
			{
				bossPlanet = SystemManager.Instance.NewPlanetVisited();
			}
			else
			{
				SystemManager.Instance.NewPlanetVisited();
			}
			visited = true;
		}

		EnemyHomeworld eh = GetComponent<EnemyHomeworld>();

		Monster monster = GetComponentInChildren<Monster>(true);
		// Outside enemy homeworlds, the monster is shown only on a boss planet and then moved to
		// the far side; homeworlds leave their monster untouched.
		if (monster != null && !eh)
		{
			monster.gameObject.SetActive(bossPlanet);
			if (bossPlanet) monster.MoveToFarSideOfPlanet();
		}
		visitedCount++;
		if (eh)
		{
			eh.Landed();
		}
	}

	public void ShatterPlanet(Vector3 craterOrigin, bool formCrater = true)
	{
		// After the boss is beaten with fewer than three story segments collected, a notification
		// prompt is shown.
		if (bossPlanet && monsterDefeated && (SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected) < 3))
		{
			NotificationUIManager.Instance.ShowNotification(Localization.GetString(NotificationUIManager.Instance.findWormholeTut.tag), -1f, PlatformManager.GenericButtonType.LSClick, "L3");
		}
		Monster monster = GetComponentInChildren<Monster>(true);
		if (monster != null)
		{
			Debug.Log("Hiding the monster for this planet until we land again");
			// Hidden here; LandingComplete decides again whether to show it on the next landing.
			monster.gameObject.SetActive(false);
		}
		
		// Battle stations never get a crater, and callers can pass formCrater as false to skip it.
		if (!battleStation && formCrater)
		{
			GetComponent<TerrainDeformation>().FormCrater(craterOrigin, 1f);
		}
		// Restarts the atmosphere that LandingComplete stopped.
		planetAtmosphere.Play();
	}

	/// <summary>
	/// Textures and meshes created at runtime are not freed with the GameObject, so each asset this
	/// script generated is destroyed here, and the planet is removed from the active list.
	/// </summary>
	private void OnDestroy()
	{
		Destroy(planetTex);
		PlanetGenerator.Instance.activePlanets.Remove(gameObject);
		if (gasRingMesh)
		{
			Destroy(gasRingMesh);
		}
		if (rings)
		{
			Destroy(rings);
		}
		Destroy(localShipMesh);
		for (int i = 0; i < localTreeMeshes.Length; i++)
		{
			Destroy(localTreeMeshes[i]);
		}
	}

	/// <summary>
	/// Creates an 8-radius trigger that later building placement needs to find, and places a
	/// reactor at its centre when a 2-unit area is clear. The bubble's own name is on the allowed
	/// list, so it does not block the reactor.
	/// </summary>
	public void MakeCityBubble(Vector3 spawnPoint)
	{
		GameObject bubbleParent = new GameObject("CityBubble");
		bubbleParent.transform.parent = transform;
		SphereCollider coll = bubbleParent.AddComponent<SphereCollider>();
		coll.radius = 8f;
		coll.isTrigger = true;
		bubbleParent.transform.position = spawnPoint;
		// Ignore Raycast keeps SpawnPoint's raycasts from hitting the bubble; overlap checks still
		// find it.
		bubbleParent.layer = LayerMask.NameToLayer("Ignore Raycast");

		if (CheckSpawnPointAvailability(spawnPoint, false, false, false, 2f))
		{
			GameObject newReactor = Instantiate(PlanetGenerator.Instance.reactorPrefab);
			newReactor.transform.position = spawnPoint;
			Vector3 localUp = (spawnPoint - transform.position).normalized;
			newReactor.transform.up = localUp;
			newReactor.transform.parent = transform;
			MeshRenderer[] generatorRenders = newReactor.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer gRender in generatorRenders)
			{
				gRender.sharedMaterial = localBuildingMaterial;
			}
		}
	}

	private IEnumerator SpawnTowers()
	{
		// Range excludes towerMaxCount. Either count can fall short, because a point still blocked
		// after 100 retries skips that tower.
		int towerCount = UnityEngine.Random.Range(planetType.towerMinCount, planetType.towerMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < towerCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint) && spawnChecks < 100)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				// spawnChecksThisFrame is not reset per tower, so the yield happens after roughly
				// every 50 failed retries across the whole loop.
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			// Checked again because the retry loop also exits at its cap while the last point is
			// still blocked.
			if (CheckSpawnPointAvailability(spawnPoint))
			{
				GameObject towerParent = new GameObject("TowerParent");
				towerParent.transform.parent = transform;
				towerParent.transform.position = spawnPoint;
				if (battleStation)
				{
					// On a battle station the tower is reparented to the warship's base model;
					// assigning parent keeps the world position already set.
					towerParent.transform.parent = GetComponent<Warship>().baseModel.transform;
				}
				GameObject newTower = Instantiate(PlanetGenerator.Instance.towerPrefab);
				newTower.GetComponent<MeshFilter>().sharedMesh = localTowerMesh;
				newTower.GetComponent<MeshRenderer>().sharedMaterial = localBuildingMaterial;
				newTower.transform.parent = towerParent.transform;
				newTower.transform.position = spawnPoint;
				Vector3 localUp = newTower.transform.position - transform.position;
				newTower.transform.up = localUp;
			}
		}
	}

	private IEnumerator SpawnSnares()
	{
		int snareCount = UnityEngine.Random.Range(planetType.snareMinCount, planetType.snareMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < snareCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint) && spawnChecks < 100)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint))
			{
				GameObject newSnare = Instantiate(PlanetGenerator.Instance.snarePrefab);
				// The snare's turret uses the tank-top mesh picked once in SetupPlanet.
				newSnare.GetComponentInChildren<SnareTurret>().turret.GetComponent<MeshFilter>().sharedMesh = localTankTop;
				MeshRenderer[] snareRenders = newSnare.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer bRend in snareRenders)
				{
					bRend.sharedMaterial = localBuildingMaterial;
				}
				newSnare.transform.parent = transform;
				newSnare.transform.position = spawnPoint;
				Vector3 localUp = newSnare.transform.position - transform.position;
				newSnare.transform.up = localUp;
			}
		}
	}

	private IEnumerator SpawnLightTowers()
	{
		int towerCount = UnityEngine.Random.Range(planetType.lightTowerMinCount, planetType.lightTowerMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < towerCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			// Light towers may stand on mountain and water deformers.
			while (!CheckSpawnPointAvailability(spawnPoint, true, false, false, 0.75f, true) && spawnChecks < 100)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, true, false, false, 0.75f, true))
			{
				GameObject newLightTower = Instantiate(PlanetGenerator.Instance.lightTowerPrefab);
				MeshRenderer[] lightTowerRenders = newLightTower.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer bRend in lightTowerRenders)
				{
					bRend.sharedMaterial = localBuildingMaterial;
				}
				newLightTower.transform.parent = transform;
				newLightTower.transform.position = spawnPoint;
				Vector3 localUp = newLightTower.transform.position - transform.position;
				newLightTower.transform.up = localUp;
			}
		}
	}

	private IEnumerator SpawnMines()
	{
		int mineCount = UnityEngine.Random.Range(planetType.sapperMinCount, planetType.sapperMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < mineCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			// Mines accept mountain terrain. They are positioned but never oriented to the
			// surface.
			while (!CheckSpawnPointAvailability(spawnPoint, true) && spawnChecks < 100)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, true))
			{
				GameObject newMineSapper = Instantiate(PlanetGenerator.Instance.magnetSapperPrefab);
				newMineSapper.GetComponentInChildren<MeshRenderer>().sharedMaterial = localBuildingMaterial;
				newMineSapper.transform.parent = transform;
				newMineSapper.transform.position = spawnPoint;
			}
		}
	}

	/// <summary>
	/// City bubbles are placed first. They retry up to 50 times without yielding, and a bubble is
	/// made even if its last point is still blocked; MakeCityBubble only skips the reactor in that
	/// case.
	/// </summary>
	private IEnumerator SpawnBuildings()
	{
		int cityBubbleCount = UnityEngine.Random.Range(planetType.cityMinCount, planetType.cityMaxCount);
		for (int i = 0; i < cityBubbleCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, false, false, false) && spawnChecks < 50)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
			}
			MakeCityBubble(spawnPoint);
		}
		int buildingConstructionsAbandoned = 0;
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < buildingCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();

			spawnChecks = 0;
			// When any city exists, each building must land inside a city bubble, and it gets up
			// to 200 retries.
			while (!CheckSpawnPointAvailability(spawnPoint, false, (cityBubbleCount > 0)) && spawnChecks < 200)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}

			if (CheckSpawnPointAvailability(spawnPoint, false, (cityBubbleCount > 0)))
			{
				// Buildings are assembled procedurally by BuildingBase rather than from a prefab,
				// then scaled to 0.15 and stood along the outward direction.
				GameObject newBuilding = new GameObject("Building");
				BuildingBase bb = newBuilding.AddComponent<BuildingBase>();
				newBuilding.layer = LayerMask.NameToLayer("Ignore Raycast");
				bb.buildingMaterial = localBuildingMaterial;
				bb.buildingHeight = UnityEngine.Random.Range(planetType.buildingMinHeight, planetType.buildingMaxHeight);
				bb.ConstructBuilding();
				newBuilding.transform.localScale *= 0.15f;
				newBuilding.transform.parent = transform;
				newBuilding.transform.position = spawnPoint;
				Vector3 localUp = newBuilding.transform.position - transform.position;
				newBuilding.transform.up = localUp;
				buildingsSpawned++;
			}
			else
			{
				buildingConstructionsAbandoned++;
			}
		}
	}

	/// <summary>
	/// Only called for non-oceanic planets; it gives each tank up to 30 retries.
	/// </summary>
	private IEnumerator SpawnTanks(int count)
	{
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < count; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint))
			{
				GameObject newTank = Instantiate(PlanetGenerator.Instance.tankPrefab);
				// The tank is given this planet as its home before it is reparented and placed.
				newTank.GetComponent<Tank>().SetHomePlanet(transform);
				newTank.transform.parent = transform;
				newTank.transform.position = spawnPoint;
				Vector3 localUp = newTank.transform.position - transform.position;
				newTank.transform.up = localUp;
				// Parts whose material name contains "ship" take the planet's ship colours.
				AdjustSpaceshipColoursForPlanet(newTank);
			}
		}
	}

	private IEnumerator SpawnEscapePods(int count)
	{
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < count; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint))
			{
				GameObject newPod = Instantiate(PlanetGenerator.Instance.escapePodPrefab);
				newPod.transform.position = spawnPoint;
				Vector3 localDown = transform.position - newPod.transform.position;
				// The negated inward vector points outward, so the pod stands upright.
				newPod.transform.up = -localDown;
				newPod.transform.parent = transform;
				MeshRenderer[] renders = newPod.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer r in renders)
				{
					r.sharedMaterial = localShipMaterial;
				}
			}
		}
	}

	private IEnumerator SpawnDefenseShips()
	{
		int spawnChecksThisFrame = 0;
		int count = UnityEngine.Random.Range(planetType.defenseShipMinCount, planetType.defenseShipMaxCount);
		for (int i = 0; i < count; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint))
			{
				GameObject newShip = Instantiate(PlanetGenerator.Instance.defensiveShipPrefab);
				GameObject shipModel = new GameObject("ShipModel");
				shipModel.AddComponent<MeshRenderer>();
				MeshFilter mf = shipModel.AddComponent<MeshFilter>();
				mf.sharedMesh = localShipMesh;
				// The generated ship mesh sits in a child, flipped 180 degrees about X.
				shipModel.transform.parent = newShip.transform;
				shipModel.transform.localPosition = Vector3.zero;
				shipModel.transform.localRotation = Quaternion.Euler(180f, 0f, 0f);
				newShip.transform.parent = transform;
				// The collider extent is read before the ship is moved. Up is then set to point
				// inward, and subtracting up times the extent moves the ship outward by its
				// half-height.
				float shipExt = newShip.GetComponent<Collider>().bounds.extents.y;
				newShip.transform.position = spawnPoint;
				Vector3 localUp = newShip.transform.position - transform.position;
				newShip.transform.up = -localUp;
				newShip.transform.position = newShip.transform.position - (newShip.transform.up * shipExt);
				newShip.GetComponent<PlanetaryShip>().planet = transform;
				shipModel.AddComponent<ScaleTransition>();
				shipModel.GetComponent<MeshRenderer>().sharedMaterial = localShipMaterial;
			}
		}
	}

	private void AdjustSpaceshipColoursForPlanet(GameObject ship)
	{
		// The name match is case-sensitive, so only materials whose names contain lowercase "ship"
		// are replaced.
		Renderer[] shipRenders = ship.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < shipRenders.Length; i++)
		{
			if (shipRenders[i].sharedMaterial.name.Contains("ship"))
			{
				shipRenders[i].sharedMaterial = localShipMaterial;
			}
		}

	}

	private IEnumerator SpawnPartLocators()
	{
		int spawnChecksThisFrame = 0;
		// Range excludes 4, so this gives 2 or 3, raised to 4 once the enemy planet has been
		// destroyed.
		int partCount = UnityEngine.Random.Range(2, 4);

		if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.EnemyPlanetDestroyed) == true)
		{
			partCount = 4;
		}

		for (int i = 0; i < partCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, true) && spawnChecks < 200)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, true))
			{
				GameObject newPart = Instantiate(PlanetGenerator.Instance.partLocatorPrefab);
				newPart.transform.parent = transform;
				newPart.transform.position = spawnPoint;
				Vector3 localUp = newPart.transform.position - transform.position;
				newPart.transform.up = localUp;
				MeshRenderer[] partRenders = newPart.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer r in partRenders)
				{
					r.sharedMaterial = localDomeMaterial;
				}
			}
		}
	}

	private IEnumerator SpawnTurrets()
	{
		int turretCount = UnityEngine.Random.Range(planetType.turretMinCount, planetType.turretMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < turretCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			// Turrets and domes need a clear 2-unit radius and get up to 200 retries each.
			while (!CheckSpawnPointAvailability(spawnPoint, false, false, false, 2f) && spawnChecks < 200)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}

			if (CheckSpawnPointAvailability(spawnPoint, false, false, false, 2f))
			{
				GameObject newTurret = Instantiate(PlanetGenerator.Instance.turretPrefab);
				newTurret.transform.parent = transform;
				newTurret.transform.position = spawnPoint;
				// Same reparenting as SpawnTowers, done after the world position is set.
				if (battleStation)
				{
					newTurret.transform.parent = GetComponent<Warship>().baseModel.transform;
				}
				Vector3 localUp = newTurret.transform.position - transform.position;
				newTurret.transform.up = localUp;
				MeshRenderer[] dishRenders = newTurret.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer r in dishRenders)
				{
					r.sharedMaterial = localBuildingMaterial;
				}
			}
		}
	}

	private IEnumerator SpawnDomes()
	{
		int domeCount = UnityEngine.Random.Range(planetType.observatoryMinCount, planetType.observatoryMaxCount);
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < domeCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, false, false, false, 2f) && spawnChecks < 200)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, false, false, false, 2f))
			{
				GameObject newObservatory = Instantiate(PlanetGenerator.Instance.observatoryPrefab);
				newObservatory.transform.parent = transform;
				newObservatory.transform.position = spawnPoint;
				Vector3 localUp = newObservatory.transform.position - transform.position;
				newObservatory.transform.up = localUp;
				MeshRenderer[] renders = newObservatory.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer r in renders)
				{
					r.sharedMaterial = localBuildingMaterial;
				}
			}
		}
	}

	private IEnumerator SpawnBoulders()
	{
		int spawnChecksThisFrame = 0;
		// Gives 10 to 14 boulders; a point still blocked after 30 retries skips that boulder
		// through continue.
		int boulderCount = UnityEngine.Random.Range(10, 15);
		for (int i = 0; i < boulderCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, true) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (!CheckSpawnPointAvailability(spawnPoint, true))
			{
				continue;
			}

			GameObject newBoulder = Instantiate(PlanetGenerator.Instance.boulderPrefabs[UnityEngine.Random.Range(0, PlanetGenerator.Instance.boulderPrefabs.Length)]);
			newBoulder.transform.localScale = vector3one * UnityEngine.Random.Range(0.3f, 0.6f);
			newBoulder.transform.parent = transform;
			newBoulder.transform.position = spawnPoint;
			newBoulder.GetComponent<BoulderBall>().gravCenter = transform.position;
			Vector3 gravDir = (newBoulder.transform.position - transform.position).normalized;
			newBoulder.transform.up = gravDir;
			// The boulder starts 3 units above the surface along its gravity direction.
			newBoulder.transform.position += gravDir * 3f;
			newBoulder.GetComponent<Renderer>().sharedMaterial = localCrystalMaterial;
		}
	}

	private IEnumerator SpawnBoats()
	{
		int spawnChecksThisFrame = 0;
		// The count scales with story progress and is truncated: 20 at a progress of 0.5 gives 10.
		int boatCount = (int)((UnityEngine.Random.Range(15, 25)) * StoryManager.Instance.GetStoryProgress());
		for (int i = 0; i < boatCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			// Boats need open water, meaning the point and four neighbours one unit away all lie
			// under water.
			while (!IsPointUnderOpenWater(spawnPoint) && spawnChecks < 50)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (IsPointUnderOpenWater(spawnPoint))
			{
				GameObject newBoat = Instantiate(PlanetGenerator.Instance.boatPrefab);
				// Moved up to the ocean shell and spun to a random heading about its local up.
				newBoat.transform.position = GetPointOnOceanSurface(spawnPoint);
				newBoat.transform.up = newBoat.transform.position - transform.position;
				newBoat.transform.parent = transform;
				newBoat.transform.RotateAround(newBoat.transform.position, newBoat.transform.up, UnityEngine.Random.Range(0, 360));
				AdjustSpaceshipColoursForPlanet(newBoat);
			}
		}
	}

	private void SpawnDrones(int droneCount)
	{
		for (int i = 0; i < droneCount; i++)
		{
			// Drones float 2 units above the nominal surface with no availability check, so they
			// may overlap other objects.
			Vector3 dronePoint = transform.position + UnityEngine.Random.onUnitSphere * (transform.localScale.x / 2f + 2f);
			GameObject newDrone = Instantiate(PlanetGenerator.Instance.dronePrefab, dronePoint, Quaternion.identity);
			newDrone.GetComponent<Drone>().homePlanet = transform;
			newDrone.GetComponentInChildren<MeshFilter>().sharedMesh = localDroneMesh;
			newDrone.GetComponentInChildren<Renderer>().sharedMaterial = localShipMaterial;
			newDrone.transform.parent = transform;
		}
	}

	/// <summary>
	/// Places forest bubbles, builds five shrub meshes, then plants trees inside the forests; when
	/// no forest exists, trees may go anywhere the checks allow.
	/// </summary>
	private IEnumerator SpawnFoliage()
	{
		int forestBubbleCount = UnityEngine.Random.Range(planetType.forestMinCount, planetType.forestMaxCount);
		for (int i = 0; i < forestBubbleCount; i++)
		{
			GameObject bubbleParent = new GameObject("ForestBubble");
			bubbleParent.transform.parent = transform;
			SphereCollider coll = bubbleParent.AddComponent<SphereCollider>();
			coll.radius = 10f;
			coll.isTrigger = true;
			// Forest bubbles use raw SpawnPoint results with no availability check, unlike city
			// bubbles.
			Vector3 spawnPoint = SpawnPoint();
			bubbleParent.transform.position = spawnPoint;
			bubbleParent.layer = LayerMask.NameToLayer("Ignore Raycast");
		}

		localTreeMeshes = new Mesh[5];
		for (int v = 0; v < 5; v++)
		{
			// The sample shrub is destroyed but its mesh is kept; this class owns those meshes and
			// frees them in OnDestroy.
			GameObject samplePlant = FoliageGenerator.Instance.NewShrub(shrubProperties);
			localTreeMeshes[v] = samplePlant.GetComponentInChildren<MeshFilter>().sharedMesh;
			Destroy(samplePlant);
		}
		int successfulTrees = 0;

		int spawnChecksThisFrame = 0;
		int faunaCount = UnityEngine.Random.Range(planetType.faunaMin, planetType.faunaMax) + terrainCount;
		for (int i = 0; i < faunaCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, true, false, (forestBubbleCount > 0)) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, true, false, (forestBubbleCount > 0)))
			{
				GameObject newTree = Instantiate(PlanetGenerator.Instance.treePrefab);
				GameObject treeParent = new GameObject("Tree Model");
				Renderer treeRenderer = treeParent.AddComponent<MeshRenderer>();
				MeshFilter treeMeshFilter = treeParent.AddComponent<MeshFilter>();
				// Range(0, 5) picks one of the five generated meshes.
				treeMeshFilter.sharedMesh = localTreeMeshes[UnityEngine.Random.Range(0, 5)];
				treeParent.transform.parent = newTree.transform.GetChild(0);
				treeParent.transform.localPosition = Vector3.zero;
				treeParent.transform.rotation = Quaternion.identity;
				// The model and the tree are each scaled by 0.03, and the tree also by a random
				// size factor, so the visible scale compounds all three.
				treeParent.transform.localScale = vector3one * 0.03f;
				newTree.transform.parent = transform;
				newTree.transform.localScale = vector3one * 0.03f * UnityEngine.Random.Range(planetType.faunaMinSize, planetType.faunaMaxSize);
				newTree.transform.position = spawnPoint;
				Vector3 localUp = newTree.transform.position - transform.position;
				newTree.transform.up = localUp;
				// The hinge is anchored at the planting point.
				newTree.GetComponent<HingeJoint>().connectedAnchor = spawnPoint;
				newTree.GetComponent<HingeJoint>().axis = newTree.transform.eulerAngles.normalized;
				treeRenderer.sharedMaterial = localFaunaMaterial;
				successfulTrees++;
			}
		}
	}

	private IEnumerator SpawnCrystals()
	{
		int crystalCount = UnityEngine.Random.Range(planetType.crystalMin, planetType.crystalMax);
		// A new crystal type is picked and one mesh generated, and every crystal on the planet
		// shares that mesh.
		CrystalGenerator.Instance.GetNewCrystalType();
		localCrystalMesh = CrystalGenerator.Instance.GenerateCrystal();
		int spawnChecksThisFrame = 0;
		for (int i = 0; i < crystalCount; i++)
		{
			Vector3 spawnPoint = SpawnPoint();
			spawnChecks = 0;
			while (!CheckSpawnPointAvailability(spawnPoint, true) && spawnChecks < 30)
			{
				spawnPoint = SpawnPoint();
				spawnChecks++;
				spawnChecksThisFrame++;
				if (spawnChecksThisFrame > spawnChecksPerFrame)
				{
					spawnChecksThisFrame = 0;
					yield return null;
				}
			}
			if (CheckSpawnPointAvailability(spawnPoint, true))
			{
				GameObject newCrystal = Instantiate(PlanetGenerator.Instance.crystalPrefab);
				GameObject crystalModel = newCrystal.transform.GetChild(0).gameObject;
				crystalModel.GetComponent<MeshFilter>().sharedMesh = localCrystalMesh;
				float crystalScale = UnityEngine.Random.Range(planetType.crystalMinSize, planetType.crystalMaxSize);
				newCrystal.transform.localScale = vector3one * crystalScale;
				newCrystal.transform.parent = transform;
				// The scale is also recorded on the Crystal component.
				newCrystal.GetComponent<Crystal>().crystalScale = crystalScale;
				newCrystal.transform.position = spawnPoint;
				Vector3 localUp = newCrystal.transform.position - transform.position;
				newCrystal.transform.up = localUp;
				newCrystal.GetComponentInChildren<MeshRenderer>().sharedMaterial = localCrystalMaterial;
			}
		}
	}

	private Quaternion RandomRotation()
	{
		// The integer overload of Range yields whole degrees from 0 to 359 on each axis.
		return Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
	}

	/// <summary>
	/// Moves the child LineRenderer under SystemManager at its origin, scales it by the sun scale
	/// and draws a circle of orbitRadius in local space, tilted by the two rotations.
	/// </summary>
	private void SetupOrbitTrace(Color planetColour)
	{
		int numPoints = 60;
		float xRadius = orbitRadius;
		float yRadius = orbitRadius;
		line = gameObject.GetComponentInChildren<LineRenderer>();
		line.transform.parent = SystemManager.Instance.transform;
		line.transform.localPosition = Vector3.zero;
		line.transform.localScale = vector3one * SystemManager.Instance.systemSunScale;
		line.transform.LookAt(transform);
		line.transform.RotateAround(line.transform.position, line.transform.up, 90f);
		line.transform.RotateAround(line.transform.position, line.transform.forward, 110f);
		// 61 points at 6-degree steps starting from 20 degrees; the last lands at 380, the same
		// spot as the first, which closes the loop.
		line.SetVertexCount(numPoints + 1);
		line.useWorldSpace = false;
		line.GetComponent<Renderer>().material.color = planetColour;
		float x, y;
		float z = 0f;
		float angle = 20f;
		for (int i = 0; i < (numPoints + 1); i++)
		{
			x = Mathf.Sin(Mathf.Deg2Rad * angle) * xRadius;
			y = Mathf.Cos(Mathf.Deg2Rad * angle) * yRadius;
			line.SetPosition(i, new Vector3(x, y, z));
			angle += (360f / numPoints);
		}
	}

	/// <summary>
	/// Casts inward from 5 units outside the point and compares how far from the centre the ground
	/// and the ocean were hit. Ground at 19.0 with ocean at 19.3 gives -0.3, meaning under water. A
	/// missed ray leaves that distance at zero.
	/// </summary>
	public float GetOceanDepthAtPoint(Vector3 surfacePoint, bool footstepCheck = false)
	{
		float oceanDepth = 0f;
		// Despite its name, this vector points from the surface toward the planet's centre.
		Vector3 pointUp = (transform.position - surfacePoint).normalized;
		Vector3 outerRay = surfacePoint - (pointUp * 5f);
		float planetHitDistance = 0f;
		RaycastHit hit;
		if (Physics.Raycast(outerRay, pointUp, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Planet")))
		{
			planetHitDistance = Vector3.Distance(hit.point, transform.position);
		}
		float oceanHitDistance = 0f;
		if (Physics.Raycast(outerRay, pointUp, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Ocean")))
		{
			oceanHitDistance = Vector3.Distance(hit.point, transform.position);
		}

		float footstepOffset = 0f;
		if (footstepCheck)
		{
			footstepOffset = 0.26f; /*Hips are above ball of foot*/
		}
		// Subtracting the footstep offset lets ground up to 0.26 above the water still count as
		// submerged.
		oceanDepth = planetHitDistance - oceanHitDistance - footstepOffset;

		return oceanDepth;
	}

	public bool IsPointUnderWater(Vector3 surfacePoint, bool footstepCheck = false)
	{
		// Desert planets hide their water, so no point counts as under it.
		if (GetComponent<TerrainDeformation>().terrainStyle == TerrainDeformation.TerrainStyle.Desert)
		{
			return false;
		}
		float depth = GetOceanDepthAtPoint(surfacePoint, footstepCheck);
		return (depth < 0f);
	}

	public Vector3 GetPointOnOceanSurface(Vector3 refPoint)
	{
		//	distance from center to surface is this objects scale x / 2
		//	Ocean should be slightly smaller than this.
		Vector3 refDir = (refPoint - transform.position).normalized;
		// The ocean sits at 0.965 of the nominal radius; a scale of 40 puts it 19.3 from the
		// centre.
		return transform.position + (refDir * (transform.localScale.x / 2f) * 0.965f);
	}

	public bool IsPointUnderOpenWater(Vector3 surfacePoint)
	{
		if (IsPointUnderWater(surfacePoint))
		{
			Vector3 spawnDir = (transform.position - surfacePoint).normalized;
			// Builds two tangent directions from the inward direction and the planet's up, then
			// tests one unit away along each, both ways.
			Vector3 right = Vector3.Cross(spawnDir, transform.up).normalized;
			Vector3 fwd = Vector3.Cross(spawnDir, right);
			Vector3[] cardinalPoints = new Vector3[]
			{
				right,
				-right,
				fwd,
				-fwd
			};
			foreach (Vector3 c in cardinalPoints)
			{
				if (!IsPointUnderWater(surfacePoint + c))
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public GameObject SpawnMonster()
	{
		// A generated boss monster with the planet's monster material is used until the first
		// ending is completed; enemy homeworlds always get a clone instead.
		bool bossMonster = !SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstEndingCompleted);

		if (GetComponent<EnemyHomeworld>())
		{
			bossMonster = false;
		}

		GameObject monster;
		if (bossMonster)
		{
			monster = Instantiate(MonsterGenerator.Instance.GenerateMonster());
			Renderer[] monsterRenders = monster.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in monsterRenders)
			{
				r.sharedMaterial = localMonsterMaterial;
			}
		}
		else
		{
			monster = Instantiate(MonsterGenerator.Instance.GenerateClone());
		}
		// Spawns above the world-up side of the planet, 8 units plus the monster's own scale
		// beyond the nominal radius.
		Vector3 monsterSpawn = transform.position + (Vector3.up * ((transform.localScale.x / 2f) + 8f + monster.transform.localScale.x));

		Rigidbody[] monsterBodies = monster.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody b in monsterBodies)
		{
			// Each body is made kinematic while it is moved, keeping its offset from the monster
			// root; bodies whose names contain "Foot" stay kinematic afterwards.
			b.isKinematic = true;
			Vector3 pos = b.transform.position - monster.transform.position;
			b.transform.position = monsterSpawn + pos;
			if (!b.gameObject.name.Contains("Foot"))
			{
				b.isKinematic = false;
			}
		}
		monster.transform.parent = transform;
		monster.GetComponent<Monster>().homePlanet = gameObject;

		return monster;
	}

	public bool CanLeavePlanet()
	{
		if (SystemManager.Instance.initPlanet != null)
		{
			return true;
		}
		return true;
	}

	public void HitCheckpoint()
	{
		checkpointsHit++;
		// The check uses equality, so the explored thoughts play once, on the fourth hit, and
		// never on a boss planet.
		if (checkpointsHit == 4 && !bossPlanet)
		{
			RobotThoughts.Instance.PlayExploredPlanetThoughts();
		}
	}

	public bool PlanetCheckpointsHit()
	{
		if (checkpointsHit >= 4 && !bossPlanet)
		{
			return true;
		}
		return false;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Landing through contact only triggers while the player is not already landed somewhere.
		if (WalkControl.Instance.landedPlanet != null)
		{
			return;
		}

		// Only the player's head can trigger it, and only after the tutorial is complete.
		if (collision.gameObject == WalkControl.Instance.head && SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.TutorialComplete))
		{
			GetComponentInChildren<AtmosphereTrigger>().TriggerLanding();
		}
	}

	private void TrySpawnHeroOpportunity()
	{
		// Picks one hero opportunity prefab at random, creates it at the origin under this planet
		// and lets TrySetup finish it.
		int prefabID = UnityEngine.Random.Range(0, PlanetGenerator.Instance.heroOpportunityPrefabs.Length);
		GameObject prefab = PlanetGenerator.Instance.heroOpportunityPrefabs[prefabID];
		GameObject newOpp = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		newOpp.transform.parent = transform;
        newOpp.GetComponent<HeroOpportunity>().TrySetup();
	}
}
