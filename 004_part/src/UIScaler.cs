/*
 * While active, lets the player resize the UI with an axis and confirm with Cross, which hides the
 * scaling panel and saves the scale. It selects its own control on enable and restores the
 * previous selection on disable when the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIScaler : MonoBehaviour
{
    public GameObject thisSelect;
    public GameObject previousSelect;

    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(thisSelect);
    }

    private void OnDisable()
    {
        if (SteadyCam.isPaused)
        {
            EventSystem.current.SetSelectedGameObject(previousSelect);
        }
    }

    private void Update()
    {
        float axisInput = -WalkControl.player.GetAxis("zaxis");

    
        // Unscaled time lets this work during pause; a full axis tilt changes the scale by 0.5 per
        // second, so crossing the 0.8 to 1 range takes 0.4 seconds.
        SettingsManager.Instance.uiScale += axisInput * Time.unscaledDeltaTime * 0.5f;


        SettingsManager.Instance.uiScale = Mathf.Clamp(SettingsManager.Instance.uiScale, 0.8f, 1f);

        SettingsManager.Instance.uiParent.transform.localScale = Vector3.one * SettingsManager.Instance.uiScale;


        if (WalkControl.player.GetButtonDown("Cross"))
        {
            SettingsManager.Instance.scalingUI.SetActive(false);
			// The scale is stored as a whole percentage, e.g. 0.85 becomes 85; the int cast
			// truncates rather than rounds.
			SaveGameManager.Instance.SetSaveDataInt("uiScale", (int)(SettingsManager.Instance.uiScale * 100f)	);
        }
    }
}
