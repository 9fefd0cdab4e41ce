/*
 * Fades in a conflict isolator around the landed planet, then fades it out and destroys it when
 * CloseIsolator is called. Each one-second fade moves the child light between this object's origin
 * and its authored position, blends the planet spotlight between 8 and 0 and tints the isolator
 * material.
 */
using UnityEngine;
using System.Collections;

public class ConflictIsolator : MonoBehaviour {

	private GameObject planet;
	private Light planetLight;

	/// <summary>
	/// Unity calls OnEnable before Start, so planetLight and baseColour are set before this
	/// coroutine reads them.
	/// </summary>
	IEnumerator Start(){
		Light light = GetComponentInChildren<Light>();
		Vector3 endPos = light.transform.localPosition;
		Vector3 startPos = Vector3.zero;

		// sharedMaterial is edited, so the tint shows on every renderer using that material.
		Material mat = transform.FindChild("Isolator").GetComponent<Renderer>().sharedMaterial;
		Color startColor = new Color(0, 0, 0, 0);
		Color endColor = baseColour;

		float timer = 0;
		while(timer < 1f){
			// The timer can pass 1 on the last frame; the Lerp calls clamp it, so the end values
			// are exact.
			timer += Time.deltaTime;
			light.transform.localPosition = Vector3.Lerp(startPos, endPos, timer);
			planetLight.intensity = Mathf.Lerp(8, 0, timer);
			mat.SetColor("_TintColor", Color.Lerp(startColor, endColor, timer));
			yield return null;
		}
	}

	public void CloseIsolator(){
		StartCoroutine(Close());
	}

	IEnumerator Close(){
		Light light = GetComponentInChildren<Light>();
		Vector3 startPos = light.transform.localPosition;
		Vector3 endPos = Vector3.zero;

		Material mat = transform.FindChild("Isolator").GetComponent<Renderer>().sharedMaterial;
		Color startColor = baseColour;
		Color endColor = new Color(0, 0, 0, 0);

		float timer = 0;
		while(timer < 1f){
			timer += Time.deltaTime;
			light.transform.localPosition = Vector3.Lerp(startPos, endPos, timer);
			planetLight.intensity = Mathf.Lerp(0, 8, timer);
			mat.SetColor("_TintColor", Color.Lerp(startColor, endColor, timer));
			yield return null;
		}

		// The object is destroyed only after the fade-out completes.
		Destroy(transform.gameObject);
	}

	Color baseColour;

	void OnEnable(){
		planet = WalkControl.Instance.landedPlanet;
		planetLight = planet.GetComponent<PlanetoidSetup>().spotLight;
		baseColour = planet.GetComponent<PlanetoidSetup>().conflictColour;
	}
}
