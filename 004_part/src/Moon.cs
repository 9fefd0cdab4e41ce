/*
 * Sends a moon around its parent planet and breaks it apart on first contact. Start borrows the
 * planet's texture, colours the material, starts an ambient loop and gives a sideways kick;
 * FixedUpdate then pulls the moon toward the planet until the first collision, which swaps in a
 * fragment prefab and destroys the moon, and OnDestroy stops the loop.
 */
using UnityEngine;

public class Moon : MonoBehaviour {

	public Transform parentPlanet;
	bool hit;
	Texture2D moonTex;
	MHandle moonLoop;
	public GameObject shatterPrefab;

	void Start () {
		moonTex = parentPlanet.GetComponent<PlanetoidSetup>().planetTex;
		moonTex.name = "MoonTexture";
		GetComponent<Renderer>().material.mainTexture = moonTex;
		Vector3 toPlanet = (parentPlanet.position - transform.position).normalized;
		// Perpendicular to both the planet direction and world up, so the impulse is tangential;
		// with the planet straight above or below, the cross product is zero and no kick is given.
		Vector3 side = Vector3.Cross(toPlanet, Vector3.up);
		//Make moons move around planets again
		GetComponent<Rigidbody>().AddForce(side * 25, ForceMode.Impulse);
		GetComponent<Rigidbody>().AddTorque(side, ForceMode.Impulse);

		//Do colors
		float sharedHue = Random.Range(0f,1f);
		float sharedSat = Random.Range(0.4f, 0.75f);
		float startingVal = Random.Range(0.5f, 0.75f);
		Color32 dayColor = ColorUtil.FromHSV(sharedHue, sharedSat, startingVal);
		Color32 starColor = ColorUtil.FromHSV(sharedHue, sharedSat, startingVal + 0.2f);
		Color32 deepColor = ColorUtil.FromHSV(sharedHue, sharedSat, 0.05f);

		GetComponent<Renderer>().material.color = dayColor;
		GetComponent<Renderer>().material.SetColor("_Color2", starColor);
		GetComponent<Renderer>().material.SetColor("_Color1", deepColor);
		GetComponent<Renderer>().material.SetFloat("_Water", 2f);

		//Moon ambience
		moonLoop = AudioManager.Instance.moonAmbientLoop.Play(transform, -1f, 1f, 0f);

		r = GetComponent<Rigidbody>();
	}

	Rigidbody r;

	void FixedUpdate(){
		if(!hit){
			Vector3 toPlanet = (parentPlanet.position - transform.position).normalized;
			// A steady pull of 5 each physics step bends the kicked path around the planet; it
			// stops once hit is set.
			r.AddForce(toPlanet * 5);
		}
	}

	void OnCollisionEnter(Collision collision){
		// hit ensures the moon shatters only once, even if more contacts arrive before it is
		// destroyed.
		if(!hit){
			hit = true;
			// The milestone counts only when the other object's hierarchy holds a WalkControl.
			if(collision.gameObject.GetComponentInParent<WalkControl>() != null){
				//Achievements
				MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_MoonDestroyed, false);
			}
			Shatter();
		}
	}

	void Shatter(){
		GameObject shatterObj = Instantiate(shatterPrefab, transform.position, transform.rotation) as GameObject;
		AudioManager.Instance.asteroidExplode.Play(transform.position, -1f, 1f, 0);
		shatterObj.transform.parent = transform.parent;
		shatterObj.transform.localScale = transform.localScale;

		//Testing, swapping in moon textures for various rocks
		foreach(MeshRenderer eachChild in shatterObj.GetComponentsInChildren<MeshRenderer>()){
			eachChild.sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
		}

		foreach(Rigidbody eachChild in shatterObj.GetComponentsInChildren<Rigidbody>()){
			eachChild.velocity = GetComponent<Rigidbody>().velocity;
		}

		Destroy(gameObject);
	}

	void OnDestroy(){
		if(moonLoop != null){
			moonLoop.Stop(-1f);
			moonLoop = null;
		}
	}
}
