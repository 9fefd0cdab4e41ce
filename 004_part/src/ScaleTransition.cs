/*
 * Grows its object from zero to targetScale over about a second each time it is enabled.
 * ShrinkAndDestroy reverses the growth and then destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScaleTransition : MonoBehaviour
{
    public Vector3 targetScale = Vector3.one;

    private bool destructionScheduled;

    private void OnEnable()
    {
        StartCoroutine(GrowToScale());
    }

    IEnumerator GrowToScale()
    {
        transform.localScale = Vector3.zero;
        float timer = 0;
        // The grow loop stops once destruction is scheduled, so it does not fight the shrink.
        while(gameObject.activeSelf && timer < 1 && !destructionScheduled)
        {
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(Vector3.zero, targetScale, timer);
            yield return null;
        }
    }

    /// <summary>
    /// Calls after the first are ignored. Shrinking starts from targetScale whatever the current
    /// scale is.
    /// </summary>
    public void ShrinkAndDestroy()
    {
        if(!destructionScheduled)
        {
            destructionScheduled = true;
            StartCoroutine(GoShrinkAndDestroy());
        }
    }

    IEnumerator GoShrinkAndDestroy()
    {
        float timer = 0;
        while(gameObject.activeSelf && timer < 1)
        {
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(targetScale, Vector3.zero, timer);
            yield return null;
        }
        Destroy(gameObject);
    }
}
