/*
 * SetupPlanetLabels destroys the labels it made before. It then puts one label, parented to the
 * planet and showing its planet type's name, over each PlanetoidSetup in the scene. Each frame,
 * Update copies whether the scan wave is playing into scanActive and into every label's active
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The labels over the system's planets, shown while a scan wave is out
public class WorldSpaceUIManager : MonoBehaviour
{
    public static WorldSpaceUIManager Instance;
    public static bool scanActive;

    public ParticleSystem scanWave;
    public GameObject planetLabelPrefab; // a world space canvas holding a Text
    public float labelHeight = 1.5f;     // over the planet's centre, in planet scales

    private List<GameObject> planetLabels = new List<GameObject>();

    private void Awake()
    {
        Instance = this;
        scanActive = false;
    }

    public void SetupPlanetLabels()
    {
        foreach (GameObject label in planetLabels)
        {
            // A label parented to a planet that has since been destroyed is gone already and reads
            // as null.
            if (label != null)
            {
                Destroy(label);
            }
        }
        planetLabels.Clear();

        foreach (PlanetoidSetup planet in FindObjectsOfType<PlanetoidSetup>())
        {
            // A planet of scale 22 with labelHeight 1.5 gets its label 33 units along its up from
            // the centre.
            GameObject label = Instantiate(planetLabelPrefab, planet.transform.position + planet.transform.up * planet.transform.localScale.y * labelHeight, Quaternion.identity);
            label.transform.parent = planet.transform;
            label.GetComponentInChildren<Text>().text = planet.planetType.name;
            label.SetActive(scanActive);
            planetLabels.Add(label);
        }
    }

    private void Update()
    {
        scanActive = scanWave.isPlaying;
        foreach (GameObject label in planetLabels)
        {
            if (label != null)
            {
                label.SetActive(scanActive);
            }
        }
    }
}
