/*
 * Data asset holding an array of RobotThoughts.NarrativeThought entries, no logic.
 */
using UnityEngine;

public class NarrativeThoughtList : ScriptableObject {

	public RobotThoughts.NarrativeThought[] thoughts;
}
