using UnityEngine;

// Marks a monster's UpperBody (MonsterGenerator adds it once all the parts exist); nothing reads it yet.
public class RigidbodyInfo : MonoBehaviour
{
}
