/*
 * Picks a terrain type for one deformer by comparing a single random value against descending
 * thresholds chosen by the parent planet's TerrainDeformation style. It then scales the deformer
 * with the planet's size. Finally it turns the deformer flat if it touches a volcano or is a
 * volcano touching another deformer.
 */
using UnityEngine;

public class Deformer : MonoBehaviour
{
	#region Enum
	public enum TerrainType
	{
		Flat,
		Mountain,
		Water,
		Gully,
		Hills,
		SuperMountain,
		Potholes,
		Volcano,
		River,
	}
	#endregion
	
	#region Variables
	public TerrainType terrainType;
	#endregion

	#region Methods
	public void Setup(GameObject parentPlanet)
	{
		TerrainDeformation.TerrainStyle style = parentPlanet.GetComponent<TerrainDeformation>().terrainStyle;
		
		// Set them all based on chance
		float chance = Random.value;

		// Each branch splits 0..1 into bands; Average gives Water above 0.8 (20%), Potholes 0.7 to
		// 0.8, Mountain and Hills 10% each, River 0.35 to 0.5 and Flat the remaining 35%.
		if (style == TerrainDeformation.TerrainStyle.Average)
		{
			// varied landscape
			
			// Bigger chance of something interesting
			if (chance > 0.8f)
			{
				terrainType = TerrainType.Water;
			}
			else if (chance > 0.7)
			{
				terrainType = TerrainType.Potholes;
			}
			else if (chance > 0.6f)
			{
				terrainType = TerrainType.Mountain;
			}
			else if (chance > 0.5f)
			{
				terrainType = TerrainType.Hills;
			}
			else if (chance > 0.35f)
			{
				terrainType = TerrainType.River;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}
		else if (style == TerrainDeformation.TerrainStyle.Mountainous)
		{
			if (chance > 0.9f)
			{
				terrainType = TerrainType.Potholes;
			}
			else if (chance > 0.40f)
			{
				terrainType = TerrainType.Mountain;
			}
			else if (chance > 0.30f)
			{
				terrainType = TerrainType.SuperMountain;
			}
			else if (chance > 0.29f)
			{
				// The Volcano band is only 0.29 to 0.30, about a 1% chance.
				terrainType = TerrainType.Volcano;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}
		else if (style == TerrainDeformation.TerrainStyle.Oceanic)
		{
			// Water takes 0.2 to 0.975, about 77.5% of draws.
			if (chance > 0.975f)
			{
				terrainType = TerrainType.Mountain;
			}
			else if (chance > 0.20f)
			{
				terrainType = TerrainType.Water;
			}
			else if (chance > 0.10f)
			{
				terrainType = TerrainType.Potholes;
			}
			else if (chance > 0.09f)
			{
				terrainType = TerrainType.Volcano;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}
		else if (style == TerrainDeformation.TerrainStyle.Desert)
		{
			if (chance > 0.8f)
			{
				terrainType = TerrainType.Gully;
			}
			else if (chance > 0.6f)
			{
				terrainType = TerrainType.Mountain;
			}
			else if (chance > 0.4)
			{
				terrainType = TerrainType.Hills;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}
		else if (style == TerrainDeformation.TerrainStyle.Volcanic)
		{
			if (chance > 0.8f)
			{
				terrainType = TerrainType.Potholes;
			}
			else if (chance > 0.6f)
			{
				terrainType = TerrainType.Water;
			}
			else if (chance > 0.5f)
			{
				terrainType = TerrainType.Volcano;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}
		else if (style == TerrainDeformation.TerrainStyle.FreshWater)
		{
			if (chance > 0.6f)
			{
				terrainType = TerrainType.River;
			}
			else if (chance > 0.5f)
			{
				terrainType = TerrainType.Hills;
			}
			else if (chance > 0.3f)
			{
				terrainType = TerrainType.Mountain;
			}
			else if (chance > 0.2f)
			{
				terrainType = TerrainType.SuperMountain;
			}
			else
			{
				terrainType = TerrainType.Flat;
			}
		}


		// A style with no branch keeps the existing terrainType; a planet of x scale 44 doubles
		// the random 2 to 5, giving 4 to 10 times the current scale.
		transform.localScale *= Random.Range(2f, 5f) * (parentPlanet.transform.localScale.x / 22);

		// Keep volcanoes from overlapping other deformers
		Collider[] colliders = Physics.OverlapSphere(transform.position, 1f);

		// OverlapSphere also returns this object's own collider, hence the != this check; only
		// pairs involving a volcano change anything, this deformer is the one flattened, and the
		// search stops there.
		foreach (Collider c in colliders)
		{
			if (c.GetComponent<Deformer>() && c.GetComponent<Deformer>() != this)
			{
				if (terrainType == TerrainType.Volcano)
				{
					terrainType = TerrainType.Flat;
					break;
				}
				else if (c.GetComponent<Deformer>().terrainType == TerrainType.Volcano)
				{
					terrainType = TerrainType.Flat;
					break;
				}
			}
		}
	}
	#endregion
}
