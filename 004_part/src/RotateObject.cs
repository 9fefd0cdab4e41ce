/*
 * Spins the object by rotationAmount Euler degrees every frame, so speed depends on frame rate.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 rotationAmount;

    private void Update()
    {
        transform.Rotate(rotationAmount);
    }
}
