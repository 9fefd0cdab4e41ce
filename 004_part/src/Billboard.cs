/*
 * Turns this object toward the main camera each frame, smoothly (rate deltaTime × 10) when lookAt
 * is set and instantly otherwise; matchRot then overwrites either result with the camera's
 * rotation.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Transform camera;

    public bool matchRot;
    public bool lookAt = true;

    void Awake()
    {
        camera = Camera.main.transform;
    }

    void Update()
    {
        if (lookAt)
        {
            Quaternion targetRotation = Quaternion.LookRotation(transform.position - camera.position, camera.up);

            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 10);
        }
        else
        {
            transform.LookAt(camera.position);
        }

        if (matchRot)
            transform.rotation = camera.rotation;
    }
}
