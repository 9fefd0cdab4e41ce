/*
 * Tracks which kind of collectible was just awarded and drives the notification panels that
 * announce it. newCollectionAwarded holds that kind until an animation event calls UIDisabled. New
 * parts come from CustomizationManager; their localized type name is written to partTypeDisplay
 * before the panel appears, and a coroutine hides the panel again after five seconds.
 */
using UnityEngine;
using System.Collections;
using Rewired;

using UnityEngine.UI;

public class CollectionManager : MonoBehaviour {

	public static CollectionManager Instance;

	public GameObject notificationUI;
	public GameObject storyNotificationUI;

	public Material newPartMaterial;
	public GameObject newPartParticles;

	public GameObject headRef;
	public GameObject torsoRef;

	public enum CollectionType{
		None,
		Story,
		Part,
	}

	public CollectionType newCollectionAwarded = CollectionType.None;

	public LocalizedString[] newPartStrings;
	public Text partTypeDisplay;

	void Awake(){
		Instance = this;
	}

	public void AwardNewCollectible(CollectionType collectionType){
		string notificationText = string.Empty;
		bool allSegmentsFound = false;
		if(collectionType == CollectionType.Story){
			int newSegment = StoryManager.Instance.GetNewSegment();
			// A zero segment is kept as Story, meaning every segment is found; any other value
			// sets the type to None.
			if(newSegment == 0){
				allSegmentsFound = true;
			}
			else{
				collectionType = CollectionType.None;
				notificationText = "New Data Segment Recovered " + newSegment + "/" + StoryManager.Instance.GetSegmentsPerArchive();
			}
		}
			
		newCollectionAwarded = collectionType;
	}


	/*
	 * the collection oject can award a new part, but they need to know which
	 * trigger the collection item in order to know which message to show
	 */
	public RobotPart AwardNewPart(){
		RobotPart newPart = CustomizationManager.Instance.UnlockNewRandomPart();
		if(newPart != null){
			// newPartStrings is indexed by the part type's enum value, so it needs one entry per
			// part type in that order.
			string text = Localization.GetString(newPartStrings[(int)newPart.partType].tag);
			Font checkFont = Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI);
			if(checkFont != null){
				partTypeDisplay.font = checkFont;
			}
			partTypeDisplay.text = text;
		}

		bool successfulUnlock = newPart != null;

		// The panel plays only when a part was unlocked and FirstPartCollected is already set;
		// PlayNewPartNotification is what sets that flag.
		if(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstPartCollected) && successfulUnlock){
			PlayNewPartNotification();
		}

		if(!successfulUnlock){
			return null;
		}
		else{
			return newPart;
		}
	}

	public void PlayNewPartNotification(){
		newCollectionAwarded = CollectionType.Part;
		SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.FirstPartCollected, true);
		notificationUI.GetComponent<UIAnimator>().Enable();
		// Stops any pending hide so repeated awards restart the five-second timer instead of
		// closing the panel early.
		StopAllCoroutines();
		StartCoroutine(DelayHideNotification());
	}

	public void ShowStoryNotification(){
		storyNotificationUI.GetComponent<UIAnimator>().Enable();
	}
		

	IEnumerator DelayHideNotification(){
		yield return new WaitForSeconds(5);
		DismissNotification();
	}

	public void DismissNotification(){
		// Disable is called only on an enabled panel, so repeated dismiss calls do nothing.
		if(notificationUI.GetComponent<UIAnimator>().isEnabled){
			notificationUI.GetComponent<UIAnimator>().Disable();
		}
	}

	public void DismissStoryNotification(){
		if(storyNotificationUI.GetComponent<UIAnimator>().isEnabled){
			storyNotificationUI.GetComponent<UIAnimator>().Disable();
		}
	}

	//used to clear notification by animation events
	private void UIDisabled(){
		newCollectionAwarded = CollectionType.None;
	}

}
