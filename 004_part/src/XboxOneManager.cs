/*
 * Defines an empty component that adds no behaviour when attached.
 */
using UnityEngine;

public class XboxOneManager: MonoBehaviour {
}
