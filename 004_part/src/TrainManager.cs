/*
 * Builds a train line on a planet. It places a station at a random free point above the surface,
 * spawns three carriages there, and chains track segments. Each segment starts at the previous
 * one's first child, is pitched by a fixed angle, and gets a small random yaw. The last segment
 * becomes an end station if its spot is free; otherwise extra segments are added until one is free
 * or the retries run out. All track pieces sit under a new TrainParent object on the planet and
 * use the planet's building material.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainManager : MonoBehaviour
{
    public static TrainManager Instance;
    public GameObject trackPrefab;
    public GameObject trainCarPrefab;

    public Material trackMat;

    public Mesh tunnelMesh;
    public Mesh trackStart;
    public Mesh trackEnd;

    public GameObject testPlanet;

    private float defaultTrackHeight = 2f;

    private void Awake()
    {
        // A testPlanet assigned in the inspector gets its track as soon as this object wakes.
        Instance = this;

        if (testPlanet != null) {
            MakeTrainTrack(testPlanet);
        }
    }

    public void MakeTrainTrack(GameObject currentPlanet)
    {
        GameObject trainParent = new GameObject("TrainParent");
        trainParent.transform.parent = currentPlanet.transform;
        SystemManager.ZeroOutTransform(trainParent.transform);

        // The track radius is half the planet's x scale plus the track height, e.g. a scale of 10
        // gives 5 + 2 = 7.
        float planetHeight = currentPlanet.transform.localScale.x / 2f + defaultTrackHeight;

        // Law of cosines for the central angle spanned by a chord of length 3.5 at that radius;
        // with radius 7, cosZ = (98 - 12.25) / 98 = 0.875, about 29 degrees.
        float cosZ = (planetHeight * planetHeight * 2 - Mathf.Pow(3.5f, 2f)) / (2 * planetHeight * planetHeight);
        float trackAngle = Mathf.Acos(cosZ) * 180f / Mathf.PI;
        // 90 minus half of (180 - angle) reduces to half the angle, about 14.5 degrees in the
        // example; each piece is pitched by this much around its local x axis.
        float trackAnglePerUnit = (90 - (180 - trackAngle) / 2);

        Mesh sMesh = currentPlanet.GetComponent<MeshFilter>().sharedMesh;


        List<Vector3> worldPointsCovered = new List<Vector3>();


        int randVert = UnityEngine.Random.Range(0, sMesh.vertices.Length);

        Vector3 firstPoint = UnityEngine.Random.onUnitSphere;
        firstPoint *= planetHeight;
        firstPoint += currentPlanet.transform.position;



        // Keeps drawing random points on the sphere of that radius until
        // CheckSpawnPointAvailability accepts one.
        while (!currentPlanet.GetComponent<PlanetoidSetup>().CheckSpawnPointAvailability(firstPoint, false, false, false, 0.75f, false))
        {
            firstPoint = UnityEngine.Random.onUnitSphere;
            firstPoint *= planetHeight;
            firstPoint += currentPlanet.transform.position;
        }

        Vector3 trackDirection = (firstPoint - currentPlanet.transform.position).normalized;

        GameObject newTrack = GameObject.Instantiate(trackPrefab);
        newTrack.transform.position = firstPoint;
        currentPlanet.GetComponent<PlanetoidSetup>().MakeCityBubble(firstPoint);

        newTrack.transform.up = trackDirection;
        newTrack.transform.localRotation = newTrack.transform.localRotation * Quaternion.Euler(trackAnglePerUnit, 0f, 0f);

        newTrack.name = "TrainStation";

        newTrack.GetComponent<MeshFilter>().mesh = trackStart;
        newTrack.GetComponent<TrainTrackSegment>().anglePerUnit = trackAnglePerUnit;
        newTrack.GetComponent<TrainTrackSegment>().heightFromPlanetCore = planetHeight;

        newTrack.transform.SetParent(trainParent.transform);

        int numCarriages = 3;

        Vector3 nextSpawnPos = newTrack.transform.position;

        //Spawn Train
        for (int j = 0; j < numCarriages; j++)
        {
            GameObject trainCarriage = GameObject.Instantiate(trainCarPrefab);

            trainCarriage.transform.position = nextSpawnPos;
            trainCarriage.transform.rotation = newTrack.transform.rotation;
            trainCarriage.transform.SetParent(currentPlanet.transform);

            trainCarriage.GetComponent<TrainCar>().station = newTrack.transform;

            if (currentPlanet.GetComponent<PlanetoidSetup>() != null)
            {
                trainCarriage.GetComponent<MeshRenderer>().sharedMaterial = currentPlanet.GetComponent<PlanetoidSetup>().localBuildingMaterial;
            }

            // Each carriage is placed one unit further along the previous carriage's forward axis,
            // so the three sit in a row starting at the station.
            nextSpawnPos += trainCarriage.transform.forward;
        }



        // Create track points
        int numPoints = 10;

        int maxAngleChange = 45;

        Transform attachTransform = newTrack.transform;

        int failPoints = 0;
        for (int i = 0; i < numPoints; i++)
        {
            GameObject newTrackSegment = GameObject.Instantiate(trackPrefab);
            // Child 0 of each piece marks where the next piece attaches, and it is also the
            // waypoint TrainCar moves to.
            newTrackSegment.transform.position = attachTransform.GetChild(0).transform.position;

            // up is radial
            Vector3 newUp = (newTrackSegment.transform.position - currentPlanet.transform.position);

            // Crossing the radial up with the previous piece's left gives a forward tangent at the
            // new point that keeps the line's heading.
            Vector3 newForward = Vector3.Cross(newUp, -attachTransform.transform.right);
            newTrackSegment.transform.rotation = Quaternion.LookRotation(newForward, newUp);

            // The integer overload of Random.Range is used, so the yaw is a whole number of
            // degrees from -45 to 44.
            float perturbance = UnityEngine.Random.Range(-maxAngleChange, maxAngleChange);

            newTrackSegment.transform.localRotation = newTrackSegment.transform.localRotation * Quaternion.Euler(trackAnglePerUnit, perturbance, 0f);

            attachTransform = newTrackSegment.transform;

            // A blocked end spot adds one more segment to the loop; after six failures failPoints
            // > 5 forces the end, so at most 16 segments are built (failures at i = 9 through 14,
            // then i = 15 ends).
            if (i == numPoints - 1)
            {
                if (currentPlanet.GetComponent<PlanetoidSetup>().CheckSpawnPointAvailability(newTrackSegment.transform.position, false, false, false, 0.75f, false) || failPoints > 5)
                {
                    newTrackSegment.GetComponent<MeshFilter>().mesh = trackEnd;

                    currentPlanet.GetComponent<PlanetoidSetup>().MakeCityBubble(newTrackSegment.transform.position);

                    // TrainCar checks endStation to send carriages back to the station instead of
                    // wrecking them.
                    newTrackSegment.GetComponent<TrainTrackSegment>().endStation = true;
                }
                else
                {
                    numPoints++;
                    failPoints++;
                }
            }

            newTrackSegment.name = "TrackSegment" + i.ToString();
            newTrackSegment.transform.SetParent(trainParent.transform);

        }

        // Passing true includes inactive children, so every segment and the station get the
        // planet's building material.
        TrainTrackSegment[] trainSegments = trainParent.GetComponentsInChildren<TrainTrackSegment>(true);

        foreach (TrainTrackSegment t in trainSegments)
        {
            t.GetComponent<MeshRenderer>().sharedMaterial = currentPlanet.GetComponent<PlanetoidSetup>().localBuildingMaterial;
        }
    }
}
