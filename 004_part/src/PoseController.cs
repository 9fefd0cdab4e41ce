using UnityEngine;

// Holds the robot in a pose while it speaks: the arms a pose raises are pushed up against the planet's pull
public class PoseController : MonoBehaviour
{
    public enum PoseType
    {
        None,
        LeftArmUp,
        RightArmUp,
        BothArmsUp
    }

    public static PoseController Instance;

    public float liftForce = 20f;
    private PoseType currentPose = PoseType.None;

    private void Awake()
    {
        Instance = this;
    }

    public void MakePose(PoseType pose)
    {
        currentPose = pose;
    }

    public void ExitPose()
    {
        currentPose = PoseType.None;
    }

    private void FixedUpdate()
    {
        WalkControl robot = WalkControl.Instance;
        if (currentPose == PoseType.LeftArmUp || currentPose == PoseType.BothArmsUp)
        {
            robot.leftArm.GetComponent<Rigidbody>().AddForce(-robot.gravDir * liftForce);
        }
        if (currentPose == PoseType.RightArmUp || currentPose == PoseType.BothArmsUp)
        {
            robot.rightArm.GetComponent<Rigidbody>().AddForce(-robot.gravDir * liftForce);
        }
    }
}
