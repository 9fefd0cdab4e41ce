/*
 * Sets this object's Image sprite to the button icon that PlatformManager returns for the
 * configured button type. A coroutine started on enable waits for the manager, then assigns the
 * sprite once per component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class PlatformButtonSwitcher : MonoBehaviour
{
    public PlatformManager.GenericButtonType buttonType;
    public bool useKeyboardVariant = false;
    public PlatformManager.GenericButtonType keyboardVariant;
    /// <summary>
    /// Set once the sprite has been assigned, so later re-enables skip the lookup.
    /// </summary>
    private bool configured;

    private void OnEnable()
    {
        if (!configured)
        {
            StartCoroutine(CheckSprite());
        }
    }


    IEnumerator CheckSprite()
    {
        // Polls once per frame until the singleton exists and reports itself configured, since the
        // sprite lookup depends on it.
        while (PlatformManager.Instance == null || PlatformManager.Instance.configured == false)
        {
            yield return null;
        }
        GetComponent<Image>().sprite = PlatformManager.Instance.GetPlatformSpecificButton(buttonType);

        // Keyboard-only setups overwrite the sprite just assigned with the keyboard variant's
        // icon.
        if (useKeyboardVariant && PlatformManager.Instance.keyboardOnly)
        {
            GetComponent<Image>().sprite = PlatformManager.Instance.GetPlatformSpecificButton(keyboardVariant);
        }
        configured = true;
    }
}
