/*
 * Handles one body-part category button in the customisation menu: selecting it sets that part
 * type in CustomizationManager and shows its arrows, and deselecting hides them. Cancel goes to
 * the nearest UIControlHandler above it, and Triangle on the focused button randomises every part.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class PartSelectorButton : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
{
    public CustomizationManager.PartType partType;
    public Text label;
    public GameObject[] arrows;
    void OnEnable()
    {
        // Swaps in a non-Western UI font when the current language needs one; otherwise the label
        // keeps its font.
        Font localizationFont = Localization.Instance.CheckNonWesternFont (Localization.FontContext.UI);
        if (localizationFont != null) {
            label.font = localizationFont;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        AudioManager.Instance.PlayUISelect ();
        CustomizationManager.Instance.SetPartType (partType, gameObject);
        foreach (GameObject arrow in arrows) {
            arrow.SetActive (true);
        }
    }
    public void OnDeselect(BaseEventData eventData)
    {
        foreach (GameObject arrow in arrows) {
            arrow.SetActive (false);
        }
    }
    public void OnCancel(BaseEventData eventData)
    {
        UIControlHandler handler = GetComponentInParent<UIControlHandler> ();
        if (handler != null) {
            handler.OnCancel ();
        }
    }
    void Update()
    {
        // Checked each frame, but it acts only on the button that has focus.
        if (EventSystem.current.currentSelectedGameObject == gameObject) {
            if (WalkControl.player.GetButtonDown ("Triangle")) {
                CustomizationManager.Instance.RandomizeAllParts ();
            }
        }
    }
}
