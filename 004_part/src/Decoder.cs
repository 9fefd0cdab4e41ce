/*
 * Runs a letter-substitution puzzle. NewCode deals the 26 letters at random into five character
 * sets and gives each active set a random shift. Knob input in Update changes the shift of the
 * selected set through ModifySet, which redraws the whole text. A set whose shift reaches 0 shows
 * its letters plainly and is marked in softLocks. CheckSet turns soft locks into real locks; it
 * runs from the timed CheckValue coroutine or the one-second autocomplete timer, and
 * ToggleActiveSet and SwitchSet move the selection past locked sets. When codesLockedCount reaches
 * 5 the issue is unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine.UI;

public class Decoder : MonoBehaviour 
{
	#region Variables
	// Cipher keys
	public string[] characterSets = new string[5];
	/// <summary>
	/// Current shift of each set, kept in 0..25 once ModifySet has run; letters of a set with shift
	/// 0 read as themselves, which is what marks the set as solved.
	/// </summary>
	private int[] setOffsets = new int[5]{ 0, 0, 0, 0, 0 };
	/// <summary>
	/// Per-issue random offset added to the knob reading, so the solving knob position changes each
	/// time NewCode runs.
	/// </summary>
	private int[] setBaseOffsets = new int[5]{ 0, 0, 0, 0, 0 };
	/// <summary>
	/// Confirmed locks, skipped by SwitchSet; codesLockedCount tracks how many are true, with 4
	/// starting the autocomplete timer and 5 ending the puzzle.
	/// </summary>
	public bool[] lockedSets = new bool[5]{ false, false, false, false, false };
	/// <summary>
	/// True while a set currently reads correctly or has nothing to solve; CheckSet promotes these
	/// to lockedSets.
	/// </summary>
	private bool[] softLocks = new bool[5]{ false, false, false, false, false };
	/// <summary>
	/// Index 0..4 of the selected set, the only one the knob input changes.
	/// </summary>
	private int currentSet = 0;

	private bool currentSetCorrect = false;

	// Strings
	private string alphabet = "abcdefghijklmnopqrstuvwxyz";
	private string stringToDecode = "if you are reading this then you are working out how to use the decoder system. you might be close to solving it so don't give up until you finish it";

	// Counters
	public int codesLockedCount = 0;

	// Gameobject references
	public Text decodeDisplay;
	/// <summary>
	/// Holds one child per set; each child's first child is the knob image, and each also has a
	/// child named Highlight.
	/// </summary>
	public Transform knobParent;
	public Text issueNumberDisplay;
	public Text issueNameDisplay;

	private int currentIssue = 1;

	// Settings
	private bool useScramble = false;

	public Animator checkingPopup;

	// Flags
	public bool initialize = false;
	/// <summary>
	/// Requires the horizontal axis to return to 0 between keyboard steps, so a held key moves the
	/// knob one step only.
	/// </summary>
	private bool axisResetForKeyboard = true;
	private float autocompleteTimer = 0;

	/// <summary>
	/// Set by CheckValue for its whole run; while true, knob and button input in Update are
	/// ignored.
	/// </summary>
	private bool lockedCheck = false;
	#endregion

	#region Methods
	// Called by the interactable
	public void NewCode(int issueNumber, string content, string title, bool fromMenu)
	{
		// The tutorial notification is shown only once, tracked by a saved flag.
		if (!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.DecoderTutorialCompleted))
        {
			NotificationUIManager.Instance.ShowFullStopNotification(Localization.GetString(NotificationUIManager.Instance.decoderNote.tag));
            SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.DecoderTutorialCompleted, true);
        }

		MusicManager.Instance.PlayStoryMusic(true);

		// Characters that belong to no set, such as spaces and punctuation, are shown unchanged by
		// ModifySet.
		content = Localization.RemoveDiacritics(content);

		lockedCheck = false;
		// When opened from the menu, initialize starts false, so the first Cross press in Update
		// only sets it instead of running a check.
		initialize = !fromMenu;
		codesLockedCount = 0;
		currentIssue = issueNumber;
		stringToDecode = content;

        // issueNumber is zero-based, so issue 0 is shown as #1.
        issueNumberDisplay.text = "#" + (issueNumber + 1);
		issueNameDisplay.text = title;

        // Reset this set
		characterSets = new string[5];

        // Randomise character sets
        List<string> charactersInAlphabet = new List<string>();

		foreach (char c in alphabet.ToCharArray())
        {
            charactersInAlphabet.Add(c.ToString());
        }

		int currentCharacterSet = 0;

        // Letters are drawn without repeats and dealt to sets 0,1,2,3,4,0,... so each letter lands
        // in exactly one set: set 0 gets six letters and sets 1 to 4 get five each.
        while (charactersInAlphabet.Count > 0)
        {
            int randomCharacterIndex = UnityEngine.Random.Range(0, charactersInAlphabet.Count);
            characterSets[currentCharacterSet] += charactersInAlphabet[randomCharacterIndex];
            charactersInAlphabet.RemoveAt(randomCharacterIndex);
            currentCharacterSet++;
            currentCharacterSet = currentCharacterSet % 5;
        }

        // Reset this set, disable all highlights except for the first
        for (int i = 0; i < knobParent.childCount; i++)
        {
            // Every knob is reset to upright and white and every lock is cleared before this
            // issue's locks are applied.
            Transform knob = knobParent.GetChild(i).GetChild(0);
            knob.localRotation = Quaternion.Euler(0,0,0);
            knob.GetComponent<Image>().color = Color.white;
            lockedSets[i] = false;
            softLocks[i] = false;
            if (i > 0)
            {
                knobParent.GetChild(i).FindChild("Highlight").GetComponent<Image>().enabled = false;
            }
        }

        // Randomise base offset
        int adjustedIssueNumber = issueNumber + 1;
        // Issue 0 uses one set and each later issue adds one, up to five; for example, issueNumber
        // 2 gives three active sets.
        adjustedIssueNumber = Mathf.Clamp(adjustedIssueNumber, 1, 5);
        for (int i = 0; i < adjustedIssueNumber; i++)
        {
            // The integer Range excludes 25, so each active set starts with a shift of 1 to 24 and
            // never reads correctly at the start.
            setOffsets[i] = UnityEngine.Random.Range(1, 25);
            setBaseOffsets[i] = setOffsets[i];

            if (PlatformManager.Instance.keyboardOnly)
            {
                // Keyboard mode draws a second shift and turns the knob to shift plus base offset
                // at 360/26 degrees per step, the same mapping Update uses for keyboard steps.
                setOffsets[i] = UnityEngine.Random.Range(1, 25);
                Transform knob = knobParent.GetChild(i).GetChild(0);
                knob.localRotation = Quaternion.Euler(0,0,360f / 26 * (setOffsets[i] + setBaseOffsets[i]));
            }
        }

        // Lock the rest
        int unavailableCodes = 5 - adjustedIssueNumber;
        
        for (int i = 0; i < unavailableCodes; i++)
        {
            // Locks from the top down: with two active sets, i = 0, 1, 2 locks sets 4, 3 and 2.
            int setIndex = 5 - (1 + i);
            lockedSets[setIndex] = true;
            softLocks[setIndex] = true;
            // A shift of 0 leaves the letters of an unavailable set unchanged in the display.
            setOffsets[setIndex] = 0;
            knobParent.GetChild(setIndex).GetChild(0).GetComponent<Image>().color = Color.black;
            codesLockedCount++;
        }

        // Lock down anything with no available characters in the string
        for (int i = 0; i < 5; i++)
        {
            // A set whose letters never occur in the text cannot be solved, so it is locked and
            // counted as done; sets already locked above are not counted twice.
            bool codesAvailable = false;

            foreach (char c in characterSets[i].ToCharArray())
            {
                if (stringToDecode.Contains(c))
                {
                    codesAvailable = true;
                }
            }

            if (!codesAvailable && !lockedSets[i])
            {
                lockedSets[i] = true;
                softLocks[i] = true;
                knobParent.GetChild(i).GetChild(0).GetComponent<Image>().color = Color.black;
                codesLockedCount++;
            }
        }
        
        # region Start
        // If the selected set is locked, the first call moves on to an unlocked one; the second
        // call moves by minus currentSet, aiming the selection at set 0 and continuing in that
        // direction if it is locked.
        if (lockedSets[currentSet])
        {
            ToggleActiveSet(1);
        }
        ToggleActiveSet(0 - currentSet);
        // With a stick the selected set gets a random shift of 1 to 25, while keyboard mode keeps
        // the shift drawn above; either call draws the scrambled text for the first time.
        if (!PlatformManager.Instance.keyboardOnly)
        {
            ModifySet(UnityEngine.Random.RandomRange(1, 26));
        }
        else
        {
            ModifySet(setOffsets[currentSet]);
        }
        #endregion
    }

    /// <summary>
    /// Works from set 4 downward for countToComplete sets, selecting each and applying its base
    /// offset as its shift; currentSet is left on the last set handled, and a count of zero or less
    /// does nothing.
    /// </summary>
    private void AutoComplete(int countToComplete)
    {
        if (countToComplete <= 0)
        {
            return;
        }
        for (int i = 0; i < countToComplete; i++)
        {
            int setIndex = (5 - 1) - i;
            Debug.Log("Autocomplete cipher " + setIndex);

            currentSet = setIndex;

            //Set the control to force the decoder solution
            ModifySet(setBaseOffsets[setIndex]);
        }
    }

    #region Update
    private void Update () 
	{
		// No input is read while the decoder's UIAnimator is disabled or a full-screen
		// notification is up.
		if (!GetComponent<UIAnimator>().isEnabled || NotificationUIManager.fullscreenNotificationActive)
        {
			return;
        }

		// Scramble the key
		if (codesLockedCount < 5 && !lockedCheck)
        {
            if (!PlatformManager.Instance.keyboardOnly)
            {
                float xAxis = -WalkControl.player.GetAxis("xaxis");
                float yAxis = WalkControl.player.GetAxis("yaxis");

                // The 0.3 dead zone keeps the knob still while the stick is near centre.
                if (Mathf.Abs(xAxis) > 0.3f || Mathf.Abs(yAxis) > 0.3f)
                {
                    float newAngle = Angle(new Vector2(xAxis, yAxis));

                    knobParent.GetChild(currentSet).GetChild(0).localRotation = Quaternion.Euler(0,0,newAngle);

                    // The angle is cut into 26 steps and moved by the base offset: with base
                    // offset 5, angles from about 290.8 to 304.6 degrees give 21 + 5 = 26, which
                    // mod 26 is 0 and solves the set.
                    int offset = (int)((newAngle) / 360 * 26);
                    offset += setBaseOffsets[currentSet];
                    offset = mod(offset, 26);

                    ModifySet(offset);
                }
            }
            else
            {
                float kAxis = WalkControl.player.GetAxis("horizontal");

                if (Mathf.Abs(kAxis) > 0 && axisResetForKeyboard)
                {
                    int offset = setOffsets[currentSet];
                    // A positive axis steps the shift down by one and a negative one steps it up,
                    // wrapping within 0..25.
                    offset += (kAxis > 0)? -1 : 1;
                    offset = mod(offset, 26);

                    knobParent.GetChild(currentSet).GetChild(0).localRotation = Quaternion.Euler(0,0,360f / 26 * (offset + setBaseOffsets[currentSet]));

                    ModifySet(offset);
                    axisResetForKeyboard = false;
                }
                if (kAxis == 0)
                {
                    axisResetForKeyboard = true;
                }
            }
        }

        // Autocompletion timer
        if (codesLockedCount == 4)
        {
            // With one set left, resting on a correct setting for one second of unscaled time runs
            // CheckSet without a button press; the count then reaches 5, so this block stops
            // running.
            if (softLocks[currentSet] && !lockedSets[currentSet])
            {
                autocompleteTimer += Time.unscaledDeltaTime;

                if (autocompleteTimer >= 1.0f)
                {
                    CheckSet();
                }
            }
            else
            {
                autocompleteTimer = 0;
            }
        }

        // Check the set confirm input
        if (!lockedCheck)
        {
            // R1 and L1 move the selection one set right or left, skipping locked sets.
            if (WalkControl.player.GetButtonDown("R1"))
            {
                AudioManager.Instance.PlayCipherSwitch();
                ToggleActiveSet(1, true);
            }
            if (WalkControl.player.GetButtonDown("L1"))
            {
                AudioManager.Instance.PlayCipherSwitch();
                ToggleActiveSet(-1, true);
            }

            // To activate the decode reader on start, we ignore this input
            if (WalkControl.player.GetButtonDown("Cross"))
            {
                if (!initialize)
                {
                    initialize = true;
                }
                else
                {
                    StartCoroutine(CheckValue());
                }
            }
        }
	}
    #endregion
	
	#region Set Behaviour
    /// <summary>
    /// Hides the current highlight before moving; SwitchSet shows the highlight of the set it lands
    /// on.
    /// </summary>
    private void ToggleActiveSet(int dir, bool holdForCheck = false)
    {
        knobParent.GetChild(currentSet).FindChild("Highlight").GetComponent<Image>().enabled = false;
        SwitchSet(dir);
    }

    private void SwitchSet(int dir)
    {
        // Wraps across the ends, so moving right from set 4 selects set 0.
        currentSet += dir;
        currentSet = mod(currentSet, 5);

        // A locked set is passed over by moving again in the same direction, unless all five are
        // locked.
        if (lockedSets[currentSet] && codesLockedCount < 5)
        {
            ToggleActiveSet(dir);
        }
        else
        {
            knobParent.GetChild(currentSet).FindChild("Highlight").GetComponent<Image>().enabled = true;
        }
    }

	/// <summary>
	/// Locks every set that currently reads correctly, not only the selected one, with a black
	/// knob, a sound and a rumble for each.
	/// </summary>
	private void CheckSet()
	{
		// Secret handshake
		for (int i = 0; i < 5; i++)
		{
			if (softLocks[i] && !lockedSets[i])
            {
                Debug.Log("Locking this code set as correct");
				lockedSets[i] = true;
				knobParent.GetChild(i).GetChild(0).GetComponent<Image>().color = Color.black;
				codesLockedCount++;

                AudioManager.Instance.PlayCipherLock();

				if (codesLockedCount < 5)
                {
                    // If we just locked the current set, deactivate the highlight and activate the next guy
					if (i == currentSet)
                    {
						knobParent.GetChild(currentSet).FindChild("Highlight").GetComponent<Image>().enabled = false;
						SwitchSet(1);
					}
				}

                // Rumble
				WalkControl.Instance.TriggerVibration(0.3f, 0.3f, 0.2f, 0.2f);
			}
		}

		// Unlocked!
		if (codesLockedCount == 5)
		{
			AudioManager.Instance.decoderStinger.Play2D(0f, -1f, 1f, 0f);
			// currentIssue is the zero-based issue number passed to NewCode.
			StoryManager.Instance.UnlockBackIssue(currentIssue);
			return;
		}
	}
	#endregion
	
	#region Scrambler
	// Moves relative to the center character set
	// Modify each other set based on this one
	private int mod(int x, int m) 
	{
	    // C#'s % keeps the sign of x, so adding m maps negatives into 0..m-1: mod(-3, 26) is 23.
	    return (x%m + m)%m;
	}
	
	/// <summary>
	/// Stores the selected set's new shift and redraws the text from stringToDecode, shifting each
	/// letter back by its own set's shift, so softLocks is refreshed for every set with a letter in
	/// the text.
	/// </summary>
	private void ModifySet(int offset) 
	{
		string encoded = stringToDecode;

        if (setOffsets[currentSet] != offset)
        {
            //Play tick sound
            AudioManager.Instance.PlayCipherTick();
        }

        setOffsets[currentSet] = offset;

		char[] alphabetArray = alphabet.ToCharArray();
		char[] encodedArray = stringToDecode.ToCharArray();

		for (int j = 0; j < encodedArray.Length; j++)
		{
			bool charFound = false;

			for (int i = 0; i < characterSets.Length; i++) 
			{
				// If the char is part of this character set, overwrite it in the encoded character array
				if (!charFound && characterSets[i].Contains(encodedArray[j].ToString())) 
				{
					// Reset placement
					int originalCharIndex = alphabetArray.ToList().IndexOf(encodedArray[j]);
					// Example: 'c' (index 2) in a set with shift 3 gives mod(-1, 26) = 25, shown
					// as 'z'; only a shift of 0 leaves the letter in place and sets the soft lock.
					int currentCharIndex = originalCharIndex - setOffsets[i];
					currentCharIndex = mod(currentCharIndex, 26);

					// Apply new encoded character
					encodedArray[j] = alphabetArray[currentCharIndex];

					if (originalCharIndex == currentCharIndex)
					{
						softLocks[i] = true;
					}
					else
					{
						softLocks[i] = false;
					}

					// Enabling setting enables it to break out of character set range for more scramble
					if (!useScramble)
					{
						charFound = true;
					}
				}
			}
		}

		string outputString = string.Empty;
		
		foreach(char c in encodedArray)
		{
			outputString += c.ToString();
		}
		
		decodeDisplay.text = outputString;
	}

	#endregion

	/// <summary>
	/// Blocks input for the whole check: about 0.4 seconds of unscaled time for the check-in
	/// animation, then CheckSet, then another 0.4 seconds for the check-out.
	/// </summary>
	private IEnumerator CheckValue()
	{
        Debug.Log("Checking this cipher");

        AudioManager.Instance.PlayCipherSwitch();
		lockedCheck = true;
		checkingPopup.Play("DecoderCheckIn");
		
		float timer = 0;
		while (timer < 1)
		{
			timer += Time.unscaledDeltaTime / 0.4f;
			yield return null;
		}

		CheckSet();

		checkingPopup.Play("DecoderCheckOut");
		timer = 0;
		while (timer < 1)
		{
			timer += Time.unscaledDeltaTime / 0.4f;
			yield return null;
		}
		lockedCheck = false;
	}

	#endregion

	/// <summary>
	/// Returns the clockwise angle from the +y axis in 0..360 degrees; Atan2(x, y) gives -180..180,
	/// and results for x &lt; 0 are wrapped, so (-1, 0) gives 360 - 90 = 270.
	/// </summary>
	public static float Angle(Vector2 p_vector2)
    {
        if (p_vector2.x < 0)
        {
            return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg * -1);
        }
        else
        {
            return Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// Stops the story music that NewCode starts.
    /// </summary>
    private void UIDisabled()
    {
        MusicManager.Instance.StopStoryMusic();
    }
}
