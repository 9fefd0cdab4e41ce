/*
 * When enabled, starts the story music and plays the Animator's Reveal state.
 */
using UnityEngine;

public class ChapterDiorama : MonoBehaviour {

	void OnEnable(){
		MusicManager.Instance.PlayStoryMusic();
		GetComponent<Animator>().Play("Reveal");
	}

}
