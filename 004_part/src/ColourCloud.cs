/*
 * A coloured cloud that gives the player its colour, identified by index, when the player's lower
 * body passes through it.
 */
using UnityEngine;
using Rewired;

public class ColourCloud : MonoBehaviour {

	public Color cloudColour;
	public int index;

	public void SetCloudColour(Color newColour, int newIndex){
		cloudColour = newColour;
		// Both shader colour properties get the same colour on the first child renderer's own
		// material instance.
		GetComponentInChildren<Renderer>().material.SetColor("_Color", cloudColour);
		GetComponentInChildren<Renderer>().material.SetColor("_Color2", cloudColour);
		index = newIndex;
	}

	void OnTriggerEnter(Collider other){
		if(other.gameObject.name == "LowerBody" && other.GetComponentInParent<WalkControl>()){
			AudioManager.Instance.newColour.Play(transform);
			other.GetComponentInParent<PlayerColour>().SetNewColour(index);
		}
	}
		
}
