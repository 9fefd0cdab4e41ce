/*
 * Each frame the watcher climbs to its topmost parent. While RobotThoughts.waitForDialog is set,
 * it eases that root toward a point hoverHeight above the head and turns to face the head;
 * otherwise it frees activeWatcher and destroys the root. OnDestroy frees the slot too, however
 * the watcher was destroyed.
 */
using UnityEngine;

// The watcher hovers over the robot's head while the dialog it speaks in lasts, then leaves.
public class Watcher : MonoBehaviour
{
    public static Watcher activeWatcher;

    public float hoverHeight = 10f;

    void Update()
    {
        Transform root = transform;
        while (root.parent != null)
        {
            root = root.parent;
        }

        if (!RobotThoughts.waitForDialog)
        {
            if (activeWatcher == this)
            {
                activeWatcher = null;
            }
            Destroy(root.gameObject);
            return;
        }

        Transform head = WalkControl.Instance.head.transform;
        root.position = Vector3.Lerp(root.position, head.position + head.up * hoverHeight, Time.deltaTime);
        transform.LookAt(head.position);
    }

    void OnDestroy()
    {
        if (activeWatcher == this)
        {
            activeWatcher = null;
        }
    }
}
