/*
 * Holds the data for one customizable robot part: its part type, mesh, lock status, default flags
 * and localized name.
 */
using UnityEngine;

public class RobotPart : MonoBehaviour
{
    public string name;
    public CustomizationManager.PartType partType;
    public Mesh mesh;
    public int lockedStatus;
    public bool isDefault;
    public bool startDefault;
    public LocalizedString locString;
    public bool hiddenByDefault;

    void OnEnable()
    {
    }
}
