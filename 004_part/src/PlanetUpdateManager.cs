/*
 * When enabled, collects every PlanetChildObject below it, inactive ones included, and each frame
 * passes them all the same deltaTime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PlanetUpdateManager : MonoBehaviour {

	List<PlanetChildObject> children = new List<PlanetChildObject>();

	void OnEnable()
	{
		children = GetComponentsInChildren<PlanetChildObject>(true).ToList();
	}

	void Update()
	{
		float deltaTime = UnityEngine.Time.deltaTime;
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i] == null)
			{
				children.Remove(children[i]);
				// Stepping back keeps the element that shifted into slot i from being skipped.
				i--;
			}
			else
			{
				children[i].InternalUpdate(deltaTime);
			}
		}
	}
}
