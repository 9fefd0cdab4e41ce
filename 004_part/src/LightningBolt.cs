using UnityEngine;
using System.Collections;

// The bolt that brings a new story: it crackles down onto its target, jolts the robot and ends the wait that
// RobotThoughts began for it.
public class LightningBolt : MonoBehaviour
{
    public Transform target;
    public int segments = 10;
    public float strikeTime = 0.5f;

    IEnumerator Start()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        line.SetVertexCount(segments + 1);
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime / strikeTime;
            Vector3 tip = Vector3.Lerp(transform.position, target.position, Mathf.Min(timer, 1f));
            for (int i = 0; i <= segments; i++)
            {
                Vector3 point = Vector3.Lerp(transform.position, tip, (float)i / segments);
                if (i > 0 && i < segments)
                {
                    point += Random.onUnitSphere * 2f;
                }
                line.SetPosition(i, point);
            }
            yield return null;
        }

        AudioManager.Instance.lightningExplosion.Play(target.position);
        WalkControl.Instance.StruckByLightning();
        SteadyCam.Instance.ShakeCamera(1f, 0.3f);
        RobotThoughts.waitForDialog = false;
        Destroy(gameObject, 0.25f);
    }
}
