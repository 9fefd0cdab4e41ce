/*
 * Each time it is enabled, spawns one coloured cloud per entry in cloudColours at random points
 * 500 units from the world origin and parents them here. On disable it destroys every child except
 * persistentParent, so clouds are rebuilt on each activation.
 */
using UnityEngine;

public class SystemX : MonoBehaviour {
	public GameObject warshipPrefab;
	public Transform persistentParent;

    public Color[] cloudColours;
    public GameObject cloudPrefab;

    private int warshipCount = 5;
    private int shipsDestroyed = 0;

    void OnEnable() {
        SetupSystem();
    }

    void SetupSystem() {
        for(int i = 0; i < cloudColours.Length; i++) {
            Vector3 initPos = UnityEngine.Random.onUnitSphere * 500f;
            var initCloud = Instantiate(cloudPrefab, initPos, Quaternion.identity);
            initCloud.transform.parent = transform;
            initCloud.GetComponent<ColourCloud>().SetCloudColour(cloudColours[i], i);
        }
    }

    void OnDisable() {
        foreach (Transform child in transform) {
            if(child != persistentParent) {
                Destroy(child.gameObject);
            }
        }
    }
}
