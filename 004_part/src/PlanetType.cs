using UnityEngine;

/// <summary>
/// Planet Type - dynamically loaded information for specific planetoid types - affects visual generation, and which goodies generate on the ground.
/// </summary>
public class PlanetType : ScriptableObject {

	/// <summary>
	/// This field hides the name inherited from Object; access through a PlanetType reference reads
	/// this field, not the asset name.
	/// </summary>
	public string name;

    /// <summary>
    /// Each Min/Max pair bounds one per-planet quantity, and Min should not exceed Max.
    /// </summary>
    public int buildingMin, buildingMax;
    public int buildingMinHeight, buildingMaxHeight; //for tall buildings (towers)
	public int cityMinCount, cityMaxCount;

    public int faunaMin, faunaMax;
    public float faunaMinSize, faunaMaxSize;
    public int crystalMin, crystalMax;
    public float crystalMinSize, crystalMaxSize;

    public int forestMinCount, forestMaxCount;

    public int tankMinCount, tankMaxCount;
    public int defenseShipMinCount, defenseShipMaxCount;
    public int droneMinCount, droneMaxCount;
    public int towerMinCount, towerMaxCount;
    public int turretMinCount, turretMaxCount;
    public int snareMinCount, snareMaxCount;
    public int sapperMinCount, sapperMaxCount;

    //core planetoid stuff
    public int lightTowerMinCount, lightTowerMaxCount;
    public int observatoryMinCount, observatoryMaxCount;

    //train
    public bool hasTrain;

}
