/*
 * Holds the building prefab sets, window textures and the bounce curve. BuildingBase builds from
 * buildingParts[activeBuildingIndex], and BuildingPart reads bounceCurve.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingManager : MonoBehaviour
{
    public static BuildingManager Instance;

    public int activeBuildingIndex;
    public List<BuildingParts> buildingParts = new List<BuildingParts>();


    public Texture2D[] windowTextures;

    public AnimationCurve bounceCurve;

    public Material defaultBuildingMaterial;

    void Awake()
    {
        Instance = this;
    }

    public Texture2D NewWindowTexture()
    {
        return windowTextures[Random.Range(0, windowTextures.Length)];
    }

    /// <summary>
    /// Serializable, so each named set of base, middle and topper prefabs can be edited in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class BuildingParts
    {
        public string name;

        public List<GameObject> buildingBases = new List<GameObject>();

        public List<GameObject> buildingMiddles = new List<GameObject>();

        public List<GameObject> buildingToppers = new List<GameObject>();
    }
}
