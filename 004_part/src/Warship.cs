/*
 * Runs a warship that warps in toward its own position and explodes when its engine count hits
 * zero. Engine children report hits through EngineDamaged, and the explosion forces a takeoff on
 * WalkControl. StartWarpArrival relies on dirToSun, which Start sets one frame after it begins.
 */
using UnityEngine;
using System.Collections;

public class Warship : MonoBehaviour {
	public GameObject engineExplosionPrefab;
	public GameObject warshipExplosionPrefab;
	public GameObject baseModel;
	public bool flying = true;
	int functionalEngines = 4;
	Vector3 dirToSun;
	float shipSpeed = 1;

	// Use this for initialization
	IEnumerator Start () {
		PlanetoidSetup ps = GetComponent<PlanetoidSetup>();
		yield return null;
		// Points from the ship toward the world origin; the warp-in starts 100 units in the
		// opposite direction.
		dirToSun = (Vector3.zero - transform.position).normalized;
	}
	
	public void StartWarpArrival(){
		StartCoroutine(WarpIn());
	}

	IEnumerator WarpIn(){
		baseModel.transform.position = transform.position - dirToSun * 100;
		baseModel.SetActive(true);
		Vector3 startPos = baseModel.transform.position;
		Vector3 endPos = transform.position;

		float timer = 0;
		// timer adds frame time, so the glide takes about one second; the snap after the loop
		// covers the final frame's shortfall.
		while(timer < 1){
			baseModel.transform.position = Vector3.Lerp(startPos, endPos, timer);
			timer += Time.deltaTime;
			yield return null;
		}
		baseModel.transform.position = endPos;
	}

	public void EngineDamaged(GameObject engine){
		functionalEngines --;
		ParticleManager.Instance.PlayLargeBuildingExplosion(engine.transform);
		Destroy(engine);
		// The count starts at 4, so the fourth reported engine triggers the explosion.
		if(functionalEngines == 0){
			Explode();
		}
	}

	void Explode(){
		WalkControl.Instance.ForcedTakeoff(true);
		Instantiate(warshipExplosionPrefab, transform.position, Quaternion.identity);
		Destroy(gameObject, 1f);
	}
}
