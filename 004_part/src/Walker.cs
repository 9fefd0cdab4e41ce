/*
 * Gives a two-footed physics rig a stepping control: pressing Up while both feet are down pushes
 * one foot up and along the body's right. A small upward impulse on the body each frame steadies
 * it.
 */
using UnityEngine;

public class Walker : MonoBehaviour {

  private int nextStep;
  public bool[] footDown = new bool[2] {true, true};
  public GameObject[] feet;
  public GameObject body;
  public float stepForce = 1000f;
  public float stabilizeForce = 10f;

  void Update () {
    if(Input.GetKeyDown (KeyCode.UpArrow) && footDown[0] && footDown[1]) {
      Debug.Log ("Take a step");
      nextStep ++;
      // nextStep starts at 0, so presses alternate feet[1], feet[0], feet[1].
      nextStep %= 2;
      feet[nextStep].GetComponent<Rigidbody>().AddForce(Vector3.up * stepForce + body.transform.right * stepForce * 3);
    }

    body.GetComponent<Rigidbody>().AddForce(Vector3.up * stabilizeForce * Time.deltaTime, ForceMode.Impulse);
  }
}
