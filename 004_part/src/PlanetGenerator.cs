/*
 * Holds the prefab, material and texture references that other scripts reach through the static
 * Instance set in Awake, and builds 1024×1024 greyscale maps from Perlin noise.
 * GeneratePlanetTextures appends hard-edged black-and-white masks to planetTextures, and
 * GetPlanetTexture reads them back by index. GeneratePlanetHeightMap appends a banded heightmap to
 * planetTerrainMaps and overwrites terrainThreshold as it goes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlanetGenerator : MonoBehaviour {

	public static PlanetGenerator Instance;

	public Transform player;
	public GameObject planetPrefab;
	public GameObject planetShatterPrefab;
	public Texture2D noiseSampler;
	public GameObject defensiveShipPrefab;
	public GameObject escapePodPrefab;
	public GameObject[] terrainPrefabs;
	public GameObject treePrefab;
	public GameObject[] boulderPrefabs;
	public GameObject humanPrefab;
	public GameObject tankPrefab;
	public GameObject crystalPrefab;
	public GameObject partLocatorPrefab;
	public GameObject craterPrefab;
	public GameObject boatPrefab;
	public GameObject dronePrefab;
	public GameObject towerPrefab;
	public GameObject moonPrefab;
	public GameObject reactorPrefab;
	public GameObject turretPrefab;
	public GameObject volcanoPrefab;
	public GameObject cloudPrefab;
	public GameObject cloudBlobPrefab;
	public Material defaultCloudMaterial;
	public GameObject snarePrefab;
	public GameObject magnetSapperPrefab;
	public GameObject fuelPrefab;
	public GameObject lightTowerPrefab;
	public GameObject observatoryPrefab;
	public GameObject[] heroOpportunityPrefabs;

	//generation variables
	public List<GameObject> activePlanets = new List<GameObject>();
	public List<Texture2D> planetTextures = new List<Texture2D>();
	public List<Texture2D> planetTerrainMaps = new List<Texture2D>();

	//defaults
	public float terrainThreshold = 0.2f;
	public float fringeTerrainThreshold = 0.05f;
	public int maxPlanets = 1;
	public int texturesToGenerate = 10;

	// Use this for initialization
	void Awake () {
		Instance = this;	
	}

	/// <summary>
	/// Each call appends, so after one call on an empty list the textures sit at indices 0 to
	/// numToGenerate − 1.
	/// </summary>
	public void GeneratePlanetTextures(int numToGenerate)
	{
		for(int i = 0; i < numToGenerate; i++)
		{
			GeneratePlanetTexture(i);
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	//make seamless heightmaps for planet, used for displaced sphere
	void GeneratePlanetHeightMap()
	{
		Texture2D tex = new Texture2D(1024, 1024, TextureFormat.RGB24, false);

		// The integer Range overload returns a whole offset from −1000 to 999, which moves each
		// map to a different patch of noise.
		float xOrg = UnityEngine.Random.Range(-1000, 1000);
		float yOrg = UnityEngine.Random.Range(-1000, 1000);

		// Sample coordinates are (512 − x) / (1024 × scale) plus the origin, so a scale of 0.1
		// makes the image span 10 noise units, and smaller scales give busier terrain.
		float scale = UnityEngine.Random.Range(0.05f, 0.3f);

		terrainThreshold = UnityEngine.Random.Range(0.1f, 0.2f);
		fringeTerrainThreshold = 0.05f;
		float polarOffset = UnityEngine.Random.Range(-0.3f, 0.3f);

		for (int x = 0; x < tex.width; x++)
		{
			for (int y = 0; y < tex.height; y++)
			{
				float i = Mathf.PerlinNoise((((tex.width / 2) - x) / (tex.width * scale)) + xOrg, (((tex.height / 2) - y) / (tex.height * scale)) + yOrg);

				// Values near 0.5 are flattened into bands: with terrainThreshold 0.15, 0.8
				// becomes 0.65, 0.6 clamps to 0.55 and 0.52 becomes 0.5.
				if (i > 0.5f + fringeTerrainThreshold)
				{
					if (i > (0.5f + terrainThreshold))
					{
						i -= terrainThreshold;
					}
					else
					{
						i = 0.5f + fringeTerrainThreshold;
					}
				}
				else if (i < 0.5f - fringeTerrainThreshold)
				{
					if (i < 0.5f - terrainThreshold)
					{
						i += terrainThreshold;
					}
					else
					{
						i = 0.5f - fringeTerrainThreshold;
					}
				}
				else
				{
					i = 0.5f;
				}

				tex.SetPixel(x, y, new Color(i, i, i));

			}
		}

		tex.Apply();
		// Repeat makes samples outside the 0–1 UV range tile the map.
		tex.wrapMode = TextureWrapMode.Repeat;
		planetTerrainMaps.Add(tex);

	}

	void GeneratePlanetTexture(int planetIndex)
	{
		Texture2D tex = new Texture2D(1024, 1024, TextureFormat.RGB24, false);

		float xOrg = UnityEngine.Random.Range(-1000, 1000);
		float yOrg = UnityEngine.Random.Range(-1000, 1000);

		float scale = UnityEngine.Random.Range(0.01f, 0.05f);
		// scale2 is smaller, so j varies faster: at 0.001 the image spans 1000 noise units,
		// against 20 to 100 for i.
		float scale2 = UnityEngine.Random.Range(0.001f, 0.01f);

		float threshold1 = UnityEngine.Random.Range(0.2f, 0.5f);
		float threshold2 = UnityEngine.Random.Range(0.3f, 0.7f);

		for (int x = 0; x < tex.width; x++)
		{
			for (int y = 0; y < tex.height; y++)
			{
				float i = Mathf.PerlinNoise((((tex.width / 2) - x) / (tex.width * scale)) + xOrg, (((tex.height / 2) - y) / (tex.height * scale)) + yOrg);

				float j = Mathf.PerlinNoise((((tex.width / 2) - x) / (tex.width * scale2)) + xOrg, (((tex.height / 2) - y) / (tex.height * scale2)) + yOrg);

				float n = 0.5f;

				// A pixel ends up white only where both noise layers pass their thresholds, and
				// black everywhere else.
				if (i > threshold1 && j > threshold2)
				{
					//don't allow smooth fade between mountains
					if(n < 0.45f)
					{
						i = 0;
					}
					else
					{
						i = 1;
					}
				}
				else
				{
					i = 0;
				}

				tex.SetPixel(x, y, new Color(i, i, i));
				
			}
		}

		tex.Apply();
		tex.wrapMode = TextureWrapMode.Repeat;
		planetTextures.Add(tex);

	}

	/// <summary>
	/// The index must be below planetTextures.Count, or the List indexer throws.
	/// </summary>
	public Texture2D GetPlanetTexture(int index)
	{
		return planetTextures[index];
	}

}
