using UnityEngine;
using System.Collections;

// On the robot: its body colour (one of the secret system's colour clouds, kept in the save data) and the light
// of the planet it stands on, tinted into its materials' highlight and shadow.
public class PlayerColour : MonoBehaviour
{
    public Material[] materials;

    IEnumerator Start()
    {
        yield return null; // the save file is read in SaveGameManager.Start
        int savedIndex = SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.SavedColourIndex.ToString(), -1);
        if (savedIndex >= 0)
        {
            TintMaterials("_Color", CloudColour(savedIndex));
        }
    }

    public void SetNewColour(int index)
    {
        TintMaterials("_Color", CloudColour(index));
        SaveGameManager.Instance.SetSaveDataInt(SaveGameManager.SaveData.SavedColourIndex, index);
    }

    public void TintHighlightForPlanet(Color highlight)
    {
        TintMaterials("_Color2", highlight);
    }

    public void TintShadowForPlanet(Color shadow)
    {
        TintMaterials("_Color1", shadow);
    }

    Color CloudColour(int index)
    {
        return SystemManager.Instance.systemX.GetComponent<SystemX>().cloudColours[index];
    }

    void TintMaterials(string property, Color colour)
    {
        foreach (Material m in materials)
        {
            m.SetColor(property, colour);
        }
    }
}
