using UnityEngine;

public class AutoRotate : MonoBehaviour {
  public Vector3 axis = Vector3.forward;
  public float speed = 1;

  // Update is called once per frame
  void Update () {
    // Speed is multiplied by deltaTime, so it is an angle per second, not per frame.
    transform.RotateAroundLocal(axis, speed * Time.deltaTime);
  }
}
