/*
 * Moves every Animator under this object to its Enable or Disable state together and sends an
 * optional notifier the UIEnabled or UIDisabled message. Disable does nothing unless the UI is
 * currently marked enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAnimator : MonoBehaviour
{
    public GameObject notifier;
    public bool isEnabled;
    public bool activeOnStart;

    private void OnEnable()
    {
        // Unless marked active on start, children are forced into their Disable state whenever
        // this object is activated.
        if (!activeOnStart)
        {
            foreach (Animator a in GetComponentsInChildren<Animator>())
            {
                a.Play("Disable");
            }
        }
    }

	public void Enable()
	{
        isEnabled = true;
        foreach (Animator a in GetComponentsInChildren<Animator>())
        {
            a.Play("Enable");
        }

        if (notifier != null)
        {
            // DontRequireReceiver keeps a notifier without a UIEnabled method from causing an
            // error.
            notifier.SendMessage("UIEnabled", SendMessageOptions.DontRequireReceiver);
        }
    }	
	public void Disable()
	{
        if (isEnabled)
        {
            isEnabled = false;
            foreach (Animator a in GetComponentsInChildren<Animator>())
            {
                a.Play("Disable");
            }

            if (notifier != null)
            {
                notifier.SendMessage("UIDisabled", SendMessageOptions.DontRequireReceiver);
            }
        }
		
	}
}
