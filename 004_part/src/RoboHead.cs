/*
 * Steers a robot head each frame toward a look target, which defaults to the SteadyCam transform
 * and can be replaced by a timed target, the current conflict enemy or a sleep target. Update aims
 * the head at the target, clamps the resulting angles, lets stick input override them and blends
 * toward the result. It also runs the timers that pick the next frame's target. ShakeHead jiggles
 * the sleep target to produce a head shake.
 */
using UnityEngine;
using System.Collections;

public class RoboHead : MonoBehaviour
{
    public static RoboHead Instance;
    public float newTargetTime = 3;
    Vector3 lookAtPosition;
    Transform lookAtTarget;
    /// <summary>
    /// Seconds the current target has been held; once past newTargetTime the target is dropped.
    /// </summary>
    public float newTargetTimer = 0;
    float headTurnTimer;
    bool shaking;
    public Transform sleepTarget;
    public bool isClamped;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    void Update()
    {
        if (CinemaCamera.cinemaMode || (SteadyCam.isPaused || Time.timeScale == 0))
        {
            return;
        }

        Transform head = transform;
        float x = 0;
        float y = 0;

        if (ConflictManager.Instance.conflictInitiated == false)
        {
            x = -WalkControl.player.GetAxis("yaxis");
            y = WalkControl.player.GetAxis("xaxis");
        }


        // Captured before the rotation is overwritten, so the blend below starts from last frame's
        // pose.
        Quaternion oldQuat = head.localRotation;
        head.rotation = Quaternion.Euler(GetTargetLookEuler());


        // Converts 0..360 Euler angles to signed form and clamps them. For example, a pitch of 350
        // becomes 10 with sign -1. It is clamped as -10 in -20..10, and the two sign multiplies
        // leave -10. A yaw of 300 becomes -60.
        float pitch = head.localRotation.eulerAngles.x;
        float yaw = head.localRotation.eulerAngles.y;

        float x1 = ((head.localRotation.eulerAngles.x < 0) || (head.localRotation.eulerAngles.x > 180)) ? -1 : 1;
        float y1 = ((head.localRotation.eulerAngles.y < 0) || (head.localRotation.eulerAngles.y > 180)) ? -1 : 1;


        pitch = Mathf.Abs(head.localRotation.eulerAngles.x) > 180 ? -(Mathf.Abs(head.localRotation.eulerAngles.x) - 360) : head.localRotation.eulerAngles.x;
        yaw = Mathf.Abs(head.localRotation.eulerAngles.y) > 180 ? -(Mathf.Abs(head.localRotation.eulerAngles.y) - 360) : head.localRotation.eulerAngles.y;


        pitch = Mathf.Clamp(pitch * x1, -20f, 10f) * x1;
        yaw = Mathf.Clamp(yaw, -60f, 60f);

        pitch *= x1;
        yaw *= y1;

        if (!CinemaCamera.cinemaMode && WalkControl.Instance.playerState != WalkControl.PlayerState.defeated)
        {
            // Stick past the 0.3 deadzone replaces the target angles: x from -1 to 1 maps pitch to
            // -20..10, matching the clamp.
            if (Mathf.Abs(x) > 0.3f || Mathf.Abs(y) > 0.3f)
            {
                pitch = x * 15 - 5;
                yaw = -y * 60;
            }
        }

        float speed = 5;
        if (shaking)
        {
            speed = 10;
        }

        if (WalkControl.Instance.playerState == WalkControl.PlayerState.sleeping)
        {
            speed = 0.5f;
        }

        // Without isClamped, the unclamped world rotation set above stays in place.
        if (isClamped)
        {
            head.localRotation = Quaternion.Lerp(oldQuat, Quaternion.Euler(pitch, yaw, 0), Time.deltaTime * speed);
        }

        if (newTargetTimer < newTargetTime && lookAtTarget != null)
        {
            newTargetTimer += Time.deltaTime;
        }
        else
        {
            newTargetTimer = 0;
        }

        // After an expiry, GetTargetLookEuler falls back to SteadyCam on the next frame, and the
        // timer restarts.
        if (newTargetTimer > newTargetTime)
        {
            lookAtTarget = null;
        }

        if (ConflictManager.Instance.currentEnemy != null)
        {
            lookAtTarget = ConflictManager.Instance.currentEnemy.head.transform;
        }

        // Runs after the enemy check, so sleeping or shaking wins over an enemy target.
        if (WalkControl.Instance.playerState == WalkControl.PlayerState.sleeping || shaking)
        {
            lookAtTarget = sleepTarget;
        }

    }

    Vector3 GetTargetLookEuler()
    {
        if (lookAtTarget == null)
        {
            lookAtTarget = SteadyCam.Instance.transform;
        }

        Vector3 direction = lookAtTarget.position - transform.position;
        // Uses the parent's up axis, so the head needs a parent transform.
        Quaternion lookRot = Quaternion.LookRotation(direction, transform.parent.up);

        return lookRot.eulerAngles;
    }

    public void LookAtNewTarget(Transform newTarget)
    {
        newTargetTimer = 0;
        lookAtTarget = newTarget;
    }

    public void ShakeHead()
    {
        shaking = true;
        StartCoroutine(ShakeHeadStep());
    }

    /// <summary>
    /// Offsets the sleep target by +5, -5, +5, -5, +5 along its right axis at 0.1 s steps. It then
    /// restores the local position captured first.
    /// </summary>
    IEnumerator ShakeHeadStep()
    {
        Vector3 startPos = sleepTarget.transform.localPosition;
        sleepTarget.transform.position += sleepTarget.transform.right * 5;
        yield return new WaitForSeconds(0.1f);
        sleepTarget.transform.position -= sleepTarget.transform.right * 10;
        yield return new WaitForSeconds(0.1f);
        sleepTarget.transform.position += sleepTarget.transform.right * 10;
        yield return new WaitForSeconds(0.1f);
        sleepTarget.transform.position -= sleepTarget.transform.right * 10;
        yield return new WaitForSeconds(0.1f);
        sleepTarget.transform.position += sleepTarget.transform.right * 10;
        yield return new WaitForSeconds(0.1f);
        sleepTarget.transform.localPosition = startPos;

        lookAtTarget = null;
        shaking = false;
    }
}
