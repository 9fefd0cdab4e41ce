/*
 * Builds the full credits text on each enable: for each item, an optional localized heading line,
 * then the names and a blank line. It applies a non-Western font override when one is returned and
 * scrolls to the top. While the parent UIAnimator is enabled, Update drifts the scroll position
 * with two input axes in unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;


public class FullCreditsDisplay : MonoBehaviour
{
    ScrollRect scroll;
    float normalizedVerticalPos;

    [System.Serializable]
    public class CreditItem
    {
        public LocalizedString locString;
        [TextArea(3, 10)]
        public string names;
    }
    public CreditItem[] creditItems;


	// Use this for initialization
	void OnEnable ()
    {
        scroll = GetComponentInParent<ScrollRect>();

        //build full string
        string fullString = string.Empty;
        foreach (CreditItem item in creditItems)
        {
            if (item.locString != null)
            {
                // Items with a localized string get their heading line first; items without one
                // show only the names.
                fullString += Localization.GetString(item.locString.tag) + "\n";
                fullString += item.names + "\n\n";
            }
            else
            {
                fullString +=  item.names + "\n\n";

            }
        }

        Text componentText = GetComponent<Text>();
        Font fontOverride = Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI);
        if (fontOverride != null)
        {
            componentText.font = fontOverride;
        }

        componentText.text = fullString;

        //reset position to top
        scroll.verticalNormalizedPosition = 1;
        scroll.verticalScrollbar.value = 1f;

        // Kept in step with the ScrollRect, where 1 is the top, so Update can accumulate input
        // from this position.
        normalizedVerticalPos = 1;
    }
	
	// Update is called once per frame
	void Update () {

        //add axis-based drift
        if(GetComponentInParent<UIAnimator>().isEnabled)
        {
            float yAxis = WalkControl.player.GetAxis("yaxis");
            // Both axes add to the position and the result is clamped to 0–1. Holding one axis at
            // 1 scrolls from bottom to top in one second, even while the game is paused.
            normalizedVerticalPos += yAxis * Time.unscaledDeltaTime;

            float vAxis = WalkControl.player.GetAxis("vertical");
            normalizedVerticalPos += vAxis * Time.unscaledDeltaTime;

            normalizedVerticalPos = Mathf.Clamp(normalizedVerticalPos, 0f, 1f);

            scroll.verticalNormalizedPosition = normalizedVerticalPos;
        }

	}
}
