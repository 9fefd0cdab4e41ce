/*
 * Runs a one-on-one laser duel between the player's robot and a monster. StartConflict aims the
 * duel and starts SetupLazerFight, which plays the camera pans, the first-meeting intro and
 * dialog, then spawns the beams and spark effects. Update then moves the beams' meeting point
 * along the line between the player's eyes and the monster's mouth, using conflictProgress. Update
 * also starts IssueChallenge whenever waitForChallenge is clear. Each challenge and mash round
 * moves conflictProgress and clears that flag again. When progress reaches either end,
 * ConflictResolved tears the duel down and either destroys the monster or forces the robot to take
 * off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ConflictManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the last ConflictManager to wake is the one other code reaches.
	/// </summary>
	public static ConflictManager Instance;

	[HideInInspector] public Monster currentEnemy;

	public GameObject eyesLazerPrefab;
	public GameObject lazerSparksPrefab;
	public GameObject lazerExplosionPrefab;
	public GameObject eyeGlowPrefab;
	/// <summary>
	/// Index 0 is the beam from eyes[0] and index 1 is the beam from eyes[1]. Both are created at
	/// the end of SetupLazerFight and destroyed in ConflictResolved.
	/// </summary>
	private LineRenderer[] playerLazers = new LineRenderer[2];
	/// <summary>
	/// Element 0 is tinted with the player colour and element 1 with the monster colour. Update
	/// treats a non-null element 0 as the sign that the beam fight is live.
	/// </summary>
	private ParticleSystem[] lazerSparks = new ParticleSystem[2];
	private LineRenderer monsterLazer;
	public ParticleSystem lazerWinBlast;

	public GameObject challengePromptParent;
	public Image[] challengeButtonDisplay;
	public Image timerDisplay;
	public Animator conflictDisplay;
	public Animator mashPrompt;
	public Image mashButtonIcon;
	public GameObject isolator;
	private GameObject activeIsolator;
	public Sprite failSprite;
	public Sprite successSprite;
	public Font[] monsterFonts;
	public Transform challengerDisplayLeft;
	public Transform challengerDisplayRight;
	public GameObject monsterTitlePrefab;
	public Animator monsterIntroFrame;
	public ParticleSystem monsterIntroParticles;
	private MHandle lazerLoopJettomero;
	private MHandle lazerLoopMonster;

	public Sprite[] buttonSprites;

	/// <summary>
	/// Rewired action names, indexed by ChallengeButtons value. The first four are the face
	/// buttons, which are the only ones used on Basic and for mashing. buttonSprites must follow
	/// the same order.
	/// </summary>
	private string[] inputStrings = new string[]{ "Cross", "Square", "Triangle", "Circle", "Up", "Down", "Left", "Right" };
	private string[] displayStrings = new string[]{ "A", "X", "Y", "B", "Up", "Down", "Left", "Right" };

	public enum ChallengeButtons { Cross, Square, Triangle, Circle, Up, Down, Left, Right }
	private string currentMashString;

	/// <summary>
	/// Indexed by the difficulty's integer value. A base of -1 means the challenge has no time
	/// limit and waits for input indefinitely.
	/// </summary>
	private float[] challengeTimerBases = new float[2]{ -1f, 3f };
	private float challengeTimer; 

	/// <summary>
	/// -1 when the monster appears left of the player on screen, 1 otherwise. It decides which
	/// challenger display shows the monster's name.
	/// </summary>
	public int conflictSide = -1;
	public Vector3 conflictCenterConstant;
	public Vector3 conflictCenter;
	public Vector3 conflictCameraCenter;
	public Vector3 conflictDirection;
	/// <summary>
	/// 0 puts the beams' meeting point at the player's eyes and 1 puts it at the monster's mouth.
	/// The player pushes it up and the monster pushes it down; during the fight Update clamps it to
	/// 0..1.
	/// </summary>
	public float conflictProgress = 0.5f;
	private Vector3 refVel = Vector3.zero;
	public Color playerLazerColour;
	public GameObject tankShellPrefab;
	public GameObject songPrefab;

	private MHandle lazerLoopSource;

	public bool conflictActive = false;
	public bool conflictInitiated = false;
	private int failedAttempts = 0;

	private bool waitingForInput = false;
	/// <summary>
	/// True while a challenge or mash round is in progress. EndChallenge or EndMash clears it, and
	/// Update then issues the next challenge.
	/// </summary>
	private bool waitForChallenge = false;

	/// <summary>
	/// Shared by IssueChallenge and MashingTime. Every path that stops it also sets it to null, so
	/// the later null checks do not stop it twice.
	/// </summary>
	private MHandle combatTimer;

	[HideInInspector] public List<WalkControl.DanceDirection> enteredNotes = new List<WalkControl.DanceDirection>();

	void Awake()
	{
		Instance = this;
	}
	
	public void StartConflict(Monster newEnemy)
	{
		// The sprite set is refreshed from PlatformManager at each conflict, so challenge icons
		// follow that sprite table.
		buttonSprites = PlatformManager.Instance.masterSprites;
		currentEnemy = newEnemy;
		WalkControl.Instance.TurnToFace(currentEnemy.hips);
		var enemyScreenX = SteadyCam.Instance.GetComponent<Camera>().WorldToScreenPoint(
			currentEnemy.mouth.position).x;
		var jettomeroScreenX = SteadyCam.Instance.GetComponent<Camera>().WorldToScreenPoint(
			WalkControl.Instance.head.transform.position).x;
		// Setup runs only when no conflict is active. The isolator and the combat music below run
		// on every call.
		if(!conflictActive)
		{
			conflictProgress = 0.5f;
			conflictCenter = Vector3.Lerp(WalkControl.Instance.head.transform.position, 
				currentEnemy.mouth.position, 0.5f);
			conflictCenterConstant = conflictCenter;
			// Example: monster at screen x 300 and player at x 700 gives side -1, with the
			// direction pointing from the monster toward the player.
			if(enemyScreenX < jettomeroScreenX)
			{
				conflictDirection = (WalkControl.Instance.head.transform.position - currentEnemy.mouth.position).normalized;
				conflictSide = -1;
			}
			else
			{
				conflictDirection = (currentEnemy.mouth.position - WalkControl.Instance.head.transform.position).normalized;
				conflictSide = 1;
			}
			StartCoroutine(SetupLazerFight());
		}
		// The isolator sits at the planet centre with its up axis pointing from the conflict
		// centre toward the planet. It is parented to the planet, and its local scale is reset
		// afterwards.
		activeIsolator = Instantiate(isolator, WalkControl.Instance.landedPlanet.transform.position, Quaternion.identity);
		activeIsolator.transform.up = WalkControl.Instance.landedPlanet.transform.position - conflictCenter;
		activeIsolator.transform.parent = WalkControl.Instance.landedPlanet.transform;
		activeIsolator.transform.localScale = Vector3.one;
		conflictActive = true;
		MusicManager.Instance.EnterCombat();
	}

	IEnumerator SetupLazerFight()
	{
		WalkControl.Instance.eyes[0].GetComponent<ParticleSystem>().Play();
		WalkControl.Instance.eyes[1].GetComponent<ParticleSystem>().Play();
		float panTimer = 0f;
		// The first pan takes 0.5 seconds and moves the meeting point from the middle to the
		// monster's mouth. Before the sparks exist, Update turns conflictProgress straight into
		// conflictCenter without smoothing.
		while(panTimer < 1f)
		{
			panTimer += (Time.deltaTime / 0.5f);
			conflictProgress = Mathf.Lerp(0.5f, 1f, panTimer);
			yield return null;
		}
		// The player's side shows the image; the monster's side later shows the monster's name.
		if(conflictSide == -1)
		{
			challengerDisplayRight.GetComponentInChildren<Text>(true).gameObject.SetActive(false);
			challengerDisplayRight.GetComponentInChildren<Image>(true).gameObject.SetActive(true);
		}
		else
		{
			challengerDisplayLeft.GetComponentInChildren<Text>(true).gameObject.SetActive(false);
			challengerDisplayLeft.GetComponentInChildren<Image>(true).gameObject.SetActive(true);
		}
		yield return new WaitForSeconds(1f);
		if(!currentEnemy.isIntroduced)
		{
			yield return StartCoroutine(MonsterIntroduction());
			yield return new WaitForSeconds(1f);
		}
		panTimer = 0f;
		// The pan back sweeps the point from the monster to the player, 1 to 0, over 0.5 seconds.
		while(panTimer < 1f)
		{
			panTimer += (Time.deltaTime / 0.5f);
			conflictProgress = Mathf.Lerp(1f, 0f, panTimer);
			yield return null;
		}
		if(conflictSide == -1)
		{
			Text monsterDisplay = challengerDisplayLeft.GetComponentInChildren<Text>(true);
			monsterDisplay.gameObject.SetActive(true);
			monsterDisplay.color = currentEnemy.monsterColour;
			monsterDisplay.font = currentEnemy.monsterFont;
			monsterDisplay.text = currentEnemy.monsterName;
			challengerDisplayLeft.GetComponentInChildren<Image>(true).gameObject.SetActive(false);
		}
		else
		{
			Text monsterDisplay = challengerDisplayRight.GetComponentInChildren<Text>(true);
			monsterDisplay.gameObject.SetActive(true);
			monsterDisplay.color = currentEnemy.monsterColour;
			monsterDisplay.font = currentEnemy.monsterFont;
			monsterDisplay.text = currentEnemy.monsterName;
			challengerDisplayRight.GetComponentInChildren<Image>(true).gameObject.SetActive(false);
		}
		// The first-meeting dialog plays once per monster; isIntroduced is set only after the
		// dialog flag clears.
		if(!currentEnemy.isIntroduced)
		{
			yield return new WaitForSeconds(1f);
			if(currentEnemy.jettomeroClone)
			{
				yield return StartCoroutine(CloneInteraction());
			}
			else
			{
				if(!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
				{
					yield return StartCoroutine(FirstMonsterInteraction());
				}
				else
				{
					RobotThoughts.Instance.PlayMonsterIntro();
				}
			}
			// Polling of the dialog flag starts only after this frame ends.
			yield return new WaitForEndOfFrame();
			while(RobotThoughts.waitForDialog)
			{
				yield return null;
			}
			currentEnemy.isIntroduced = true; 
		}
		yield return new WaitForSeconds(0.5f);
		panTimer = 0f;
		while(panTimer < 1f)
		{
			panTimer += (Time.deltaTime / 0.5f);
			conflictProgress = Mathf.Lerp(1f, 0.5f, panTimer);
			yield return null;
		}
		waitingForInput = true;
		while(waitingForInput)
		{
			waitingForInput = false;
			yield return null;
		}
		// The combat tutorial notice is shown once, and the save flag keeps it from showing again.
		if(!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.CombatTutorialCompleted))
		{
			NotificationUIManager.Instance.ShowFullStopNotification(
				Localization.GetString(NotificationUIManager.Instance.conflictNote.tag)
			);
			SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.CombatTutorialCompleted, true);
			yield return new WaitForSeconds(1f);
		}
		MusicManager.Instance.StartCombat();
		conflictDisplay.Play("Enable");
		currentEnemy.StartStepInPlace();
		currentEnemy.ArmsUp();
		WalkControl.Instance.StartStepInPlace();
		WalkControl.Instance.ArmsUp();
		// The wait is 0.375 seconds between the stepping animation starting and the laser loops
		// and beams appearing.
		yield return new WaitForSeconds(0.25f + 0.125f);
		lazerLoopJettomero = AudioManager.Instance.combatLazerLoopJettomero.Play(WalkControl.Instance.head.transform, -1f, 1f, 0f);
		lazerLoopMonster = AudioManager.Instance.combatLazerLoopMonster.Play(currentEnemy.head.transform, -1f, 1f, 0f);
		WalkControl.Instance.head.GetComponent<Rigidbody>().isKinematic = true;
		conflictInitiated = true;
		GameObject monsterLazer = Instantiate(eyesLazerPrefab);
		this.monsterLazer = monsterLazer.GetComponent<LineRenderer>();
		this.monsterLazer.material.color = currentEnemy.monsterColour;
		GameObject pLazerR = Instantiate(eyesLazerPrefab);
		GameObject pLazerL = Instantiate(eyesLazerPrefab);
		playerLazers[0] = pLazerR.GetComponent<LineRenderer>();
		playerLazers[1] = pLazerL.GetComponent<LineRenderer>();
		playerLazers[0].material.color = playerLazerColour;
		playerLazers[1].material.color = playerLazerColour;
		// The beams grow from their sources to the meeting point over 0.1 seconds. Each frame
		// rebuilds the end point as a Lerp from the source by introTimer.
		float introTimer = 0f;
		while(introTimer < 1f)
		{
			introTimer += (Time.deltaTime / 0.1f);
			var monsterHeadPos = currentEnemy.mouth.position;
			var playerHeadPos = Vector3.Lerp(WalkControl.Instance.eyes[0].position,
				WalkControl.Instance.eyes[1].position, 0.5f);
			conflictCenter = Vector3.Lerp(playerHeadPos, monsterHeadPos, conflictProgress);
			Vector3[] monsterLazerPositions = new Vector3[]{
				currentEnemy.mouth.position,
				Vector3.Lerp(currentEnemy.mouth.position, conflictCenter, introTimer)
			};
			Vector3[][] playerLazersPositions = new Vector3[][]{
				new Vector3[]{
				WalkControl.Instance.eyes[0].position,
					Vector3.Lerp(WalkControl.Instance.eyes[0].position, conflictCenter, introTimer)
				}, 
				new Vector3[]{
					WalkControl.Instance.eyes[1].position,
					Vector3.Lerp(WalkControl.Instance.eyes[1].position, conflictCenter, introTimer)
				}
			};
			// Child line renderers get the same two points. Any LazerLightning component on them
			// is given the same array.
			foreach(LineRenderer l in monsterLazer.GetComponentsInChildren<LineRenderer>())
			{
				l.SetPositions(monsterLazerPositions);
				if(l.gameObject.GetComponent<LazerLightning>() != null)
				{
					l.gameObject.GetComponent<LazerLightning>().positions = monsterLazerPositions;
				}
			}
			for(int i = 0; i < 2; i++)
			{
				foreach(LineRenderer l in playerLazers[i].GetComponentsInChildren<LineRenderer>())
				{
					l.SetPositions(playerLazersPositions[i]);
					if(l.gameObject.GetComponent<LazerLightning>() != null)
					{
						l.gameObject.GetComponent<LazerLightning>().positions = playerLazersPositions[i];
					}
				}
			}
			yield return null;
		}
		// The sparks are created last. Update's fight branch starts when lazerSparks[0] exists, so
		// that branch never runs before all three beams are built.
		for(int i = 0; i < 2; i++)
		{
			GameObject pLazerSpark = Instantiate(lazerSparksPrefab);
			lazerSparks[i] = pLazerSpark.GetComponent<ParticleSystem>();
			lazerSparks[i].transform.position = conflictCenter;
			if(i == 0)
			{
				foreach(ParticleSystem p in pLazerSpark.GetComponentsInChildren<ParticleSystem>())
				{
					p.startColor = playerLazerColour;
				}
			}
			else
			{
				foreach(ParticleSystem p in pLazerSpark.GetComponentsInChildren<ParticleSystem>())
				{
					p.startColor = currentEnemy.monsterColour;
				}
			}
		}
	}

	IEnumerator MonsterIntroduction()
	{
		// SteadyCam is disabled so that it does not fight the scripted camera moves; it is
		// re-enabled at the end.
		SteadyCam.Instance.enabled = false;
		Transform camera = SteadyCam.Instance.transform;
		// The camera aims at a point one camera-up above the monster's head and moves 7 units
		// toward it.
		Vector3 dirToMonster = (currentEnemy.head.transform.position + camera.up - camera.position).normalized;
		Vector3 startPos = camera.position;
		Vector3 targetPos = camera.position + dirToMonster * 7f;
		float timer = 0f;
		// Game time runs at half speed during the intro. Every loop here uses unscaledDeltaTime,
		// so the durations are real seconds.
		Time.timeScale = 0.5f;
		monsterIntroFrame.Play("FrameIn");
		monsterIntroParticles.Play();
		AudioManager.Instance.monsterIntro.Play2D(0f, -1f, 1f, 0f);

		while(timer < 1f)
		{
			timer += (Time.unscaledDeltaTime / 0.3f);
			camera.position = Vector3.Lerp(startPos, targetPos, timer);
			// The camera rolls 60 degrees per real second around its own forward axis, so the
			// 0.3-second move turns it about 18 degrees.
			camera.Rotate(SteadyCam.Instance.transform.forward, 60f * Time.unscaledDeltaTime, Space.World);
			yield return null;
		}
		GameObject monsterTitle = Instantiate(monsterTitlePrefab);
		// The title starts 20 units to the left of the view and stops 2 units to the left, 6 units
		// ahead and 1 unit down.
		Vector3 startTextPos = camera.position + camera.forward * 6f - camera.right * 20f - camera.up * 1f;
		Vector3 targetTextPos = camera.position + camera.forward * 6f - camera.right * 2f - camera.up * 1f;
		monsterTitle.transform.rotation = camera.rotation;
		Text monsterName = monsterTitle.GetComponentInChildren<Text>();
		monsterName.text = currentEnemy.monsterName;
		monsterName.color = currentEnemy.monsterColour;
		monsterName.font = currentEnemy.monsterFont;
		AudioManager.Instance.monsterTitleIn.Play2D(0f, -1f, 1f, 0f);
		timer = 0f;
		while(timer < 1f)
		{
			timer += (Time.unscaledDeltaTime / 0.5f);
			monsterTitle.transform.position = Vector3.Lerp(startTextPos, targetTextPos, timer);
			yield return null;
		}
		timer = 0f;
		// The title drifts right at 1 unit per second for 3 seconds. After normal time resumes, it
		// flies right at 50 units per second for 1 second.
		while(timer < 1f)
		{
			timer += (Time.unscaledDeltaTime / 3f);
			monsterTitle.transform.position = monsterTitle.transform.position + monsterTitle.transform.right * Time.unscaledDeltaTime;
			yield return null;
		}
		monsterIntroFrame.Play("FrameOut");
		AudioManager.Instance.monsterTitleOut.Play2D(0f, -1f, 1f, 0f);
		Time.timeScale = 1f;
		timer = 0f;
		while(timer < 1f)
		{
			timer += (Time.unscaledDeltaTime / 1f);
			monsterTitle.transform.position = monsterTitle.transform.position + monsterTitle.transform.right * Time.unscaledDeltaTime * 50f;
			yield return null;
		}
		Destroy(monsterTitle);
		SteadyCam.Instance.enabled = true;
	}

	IEnumerator IssueChallenge()
	{
		yield return new WaitForSeconds(1f);
		timerDisplay.gameObject.SetActive(true);
		// Only as many display slots as there are buttons in the sequence are shown; the others
		// are hidden. Each shown slot has its result child hidden until it is pressed.
		ChallengeButtons[] newChallenge = CreateNewChallenge();
		for(int i = 0; i < challengeButtonDisplay.Length; i++)
		{
			if(i < newChallenge.Length)
			{
				challengeButtonDisplay[i].gameObject.SetActive(true);
				challengeButtonDisplay[i].CrossFadeAlpha(1f, 0.1f, true);
				challengeButtonDisplay[i].sprite = buttonSprites[(int)newChallenge[i]];
				challengeButtonDisplay[i].transform.GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				challengeButtonDisplay[i].gameObject.SetActive(false);
			}
		}
		challengePromptParent.GetComponent<Animator>().Play("Show");
		AudioManager.Instance.uiCombatPrompt.Play2D(0f, -1f, 1f, 0f);
		float baseTimer = challengeTimerBases[(int)SettingsManager.difficulty];
		// Example on Involved with a base of 3: a 4-button sequence at story progress 0.5 gets 3 /
		// 3 × 4 × 0.75 = 3 seconds.
		if(SettingsManager.difficulty == SettingsManager.Difficulty.Involved)
		{
			baseTimer /= 3f;
			baseTimer *= newChallenge.Length;
			baseTimer *= Mathf.Lerp(1f, 0.5f, StoryManager.Instance.GetStoryProgress());
		}
		challengeTimer = baseTimer;
		int progress = 0;
		// The timer sound plays only for timed challenges. With a base of -1, neither the sound
		// nor the fill is updated.
		if(challengeTimer > 0f)
		{
			combatTimer = AudioManager.Instance.combatTimer.Play2D(0f, -1f, 1f, 0f);
		}
		while(challengeTimer > 0f || challengeTimer == -1f)
		{
			if(challengeTimer != -1f)
			{
				challengeTimer -= Time.deltaTime;
				var timerProgress = challengeTimer / baseTimer;
				timerDisplay.fillAmount = timerProgress;
				if(combatTimer != null)
				{
					combatTimer.InputParameter = timerProgress;	
				}
			}
			yield return null;
			// The input is read after the yield. A frame's time is therefore spent before its
			// input is checked.
			if(WalkControl.player.GetButtonDown(inputStrings[(int)newChallenge[progress]]))
			{
				Image buttonPressedImage = challengeButtonDisplay[progress].transform.GetChild(0).GetComponent<Image>();
				buttonPressedImage.sprite = successSprite;
				buttonPressedImage.color = Color.green;
				buttonPressedImage.gameObject.SetActive(true);
				AudioManager.Instance.uiCombatInputSuccess.Play2D(0f, -1f, 1f, 0f);
				challengeButtonDisplay[progress].CrossFadeAlpha(0.2f, 0.2f, true);
				progress++;
				// Completing the whole sequence ends the challenge as a success.
				if(progress == newChallenge.Length)
				{
					if(combatTimer != null)
					{
						combatTimer.Stop(-1f);
						combatTimer = null;
					}
					EndChallenge(true);
					yield break;
				}
			}
			else if(WalkControl.player.GetAnyButtonDown())
			{
				// Only a press of one of the eight mapped actions fails the challenge. Other
				// buttons are ignored.
				for(int i = 0; i < inputStrings.Length; i++)
				{
					if(WalkControl.player.GetButtonDown(inputStrings[i]))
					{
						Image buttonPressedImage = challengeButtonDisplay[progress].transform.GetChild(0).GetComponent<Image>();
						buttonPressedImage.sprite = failSprite;
						buttonPressedImage.color = Color.red;
						buttonPressedImage.gameObject.SetActive(true);
						AudioManager.Instance.uiCombatInputFail.Play2D(0f, -1f, 1f, 0f);
						if(combatTimer != null)
						{
							combatTimer.Stop(-1f);
							combatTimer = null;
						}
						EndChallenge(false);
						yield break;
					}
				}
			}
		}
		// Reached only when a timed challenge runs out, which counts as a failure.
		if(combatTimer != null)
		{
			combatTimer.Stop(-1f);
			combatTimer = null;
		}
		EndChallenge(false);
	}

	private void EndChallenge(bool wasSuccess)
	{
		Transform winnerSource;
		if(wasSuccess)
		{
			winnerSource = WalkControl.Instance.head.transform;
			AudioManager.Instance.combatStingerSuccess.Play(winnerSource, -1f, 1f, 0f);
			AudioManager.Instance.combatLazerStartJettomero.Play(WalkControl.Instance.head.transform, -1f, 1f, 0f);
		}
		else
		{
			winnerSource = currentEnemy.mouth.transform;
			AudioManager.Instance.combatStingerFail.Play(winnerSource, -1f, 1f, 0f);
			AudioManager.Instance.combatLazerStartMonster.Play(currentEnemy.head.transform, -1f, 1f, 0f);
		}
		// The win blast plays at the head of whoever won the challenge.
		lazerWinBlast.transform.position = winnerSource.position;
		lazerWinBlast.Play();
		challengePromptParent.GetComponent<Animator>().Play("Hide");
		timerDisplay.fillAmount = 0f;
		timerDisplay.gameObject.SetActive(false);
		// Before the first system is completed, a failed challenge changes nothing and a success
		// starts an offensive mash. Progress therefore only moves toward the monster.
		if(!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
		{
			if(wasSuccess)
			{
				StartCoroutine(MashingTime(true));
			}
			else
			{
				waitForChallenge = false;
			}
		}
		else if(SettingsManager.difficulty == SettingsManager.Difficulty.Basic)
		{
			// Basic has no mash rounds. Example: from 0.5, three wins give 1.1, which Update
			// clamps to 1 and resolves as a player win.
			conflictProgress += wasSuccess ? 0.2f : -0.2f;
			waitForChallenge = false;
		}
		else
		{
			StartCoroutine(MashingTime(wasSuccess));
		}
	}

	IEnumerator MashingTime(bool offensive)
	{
		// Each mash round lasts 2 seconds of game time.
		float mashTime = 2f;
		float timer = 0f;
		mashPrompt.Play("Show");
		AudioManager.Instance.uiCombatPrompt.Play2D(0f, -1f, 1f, 0f);
		// Range with integer bounds excludes the upper bound, so only the four face buttons, 0 to
		// 3, are picked.
		int buttonIndex = UnityEngine.Random.Range(0, 4);
		currentMashString = inputStrings[buttonIndex];
		mashButtonIcon.sprite = buttonSprites[buttonIndex];
		timerDisplay.gameObject.SetActive(true);
		float blockTimer = 0f;
		combatTimer = AudioManager.Instance.combatTimer.Play2D(0f, -1f, 1f, 0f);
		int currentPresses = 0;
		while(timer < 1f)
		{
			timer += (Time.deltaTime / mashTime);
			if(offensive)
			{
				if(WalkControl.player.GetButtonDown(currentMashString))
				{
					// Each correct press pushes the point 0.025 toward the monster. Example: 20
					// presses move it from 0.5 to 1.0.
					conflictProgress += 0.025f;
					AudioManager.Instance.uiCombatInputMash.Play2D(0f, -1f, 1f, 0f);
					if(currentEnemy != null && currentEnemy.jettomeroClone)
					{
						// Against a clone, the sixth press picks a new random button and restarts
						// the count; the new pick may be the same button.
						if(currentPresses >= 5)
						{
							buttonIndex = UnityEngine.Random.Range(0, 4);
							currentMashString = inputStrings[buttonIndex];
							mashButtonIcon.sprite = buttonSprites[buttonIndex];
							currentPresses = 0;
						}
						else
						{
							currentPresses++;
						}
					}
					if(conflictProgress > 1f)
					{
						EndMash();
						yield break;
					}
				}
			}
			else
			{
				if(WalkControl.player.GetButtonDown(currentMashString))
				{
					// Each press adds five frames' worth of block time, and one frame of it is
					// spent on the same frame. Roughly one press every five frames keeps the block
					// up.
					blockTimer += (Time.deltaTime * 5f);
					AudioManager.Instance.uiCombatInputMash.Play2D(0f, -1f, 1f, 0f);

				}
				blockTimer -= Time.deltaTime;
				blockTimer = Mathf.Clamp(blockTimer, 0f, 1f);
				if(blockTimer <= 0f)
				{
					// While unblocked, the point slides toward the player at 0.25 per second, so
					// at most 0.5 over a full round.
					conflictProgress -= (Time.deltaTime / (mashTime * 2f));
					if(conflictProgress < 0f)
					{
						EndMash();
						yield break;
					}
				}
			}
			timerDisplay.fillAmount = 1f - timer;
			if(combatTimer != null)
			{
				combatTimer.InputParameter = 1f - timer;
			}
			yield return null;
		}
		EndMash();
	}

	private void EndMash()
	{
		if(combatTimer != null)
		{
			combatTimer.Stop(-1f);
			combatTimer = null;
		}
		timerDisplay.gameObject.SetActive(false);
		mashPrompt.Play("Hide");
		waitForChallenge = false;
	}

	private ChallengeButtons[] CreateNewChallenge()
	{
		// Basic and the middle difficulty always use three buttons.
		int challengeLength = 3;
		if(SettingsManager.difficulty == SettingsManager.Difficulty.Involved)
		{
			// Example on Involved at progress 0.5: a random value of 0.4 gives 2.7, which becomes
			// length 2; a random value of 0.9 gives 4.2, which becomes length 4.
			challengeLength = (int)((UnityEngine.Random.value + conflictProgress) * 3f);
			challengeLength = Mathf.Clamp(challengeLength, 2, 4);
		}
		ChallengeButtons[] newChallenge = new ChallengeButtons[challengeLength];
		// Difficulties above Basic draw from all eight actions, including the directions; Basic
		// draws only from the four face buttons.
		var maximumButtons = SettingsManager.difficulty.CompareTo(SettingsManager.Difficulty.Basic) > 0 ? 
			8 : 4;
		for(int i = 0; i < challengeLength; i++)
		{
			newChallenge[i] = (ChallengeButtons)UnityEngine.Random.Range(0, maximumButtons);
		}
		return newChallenge;
	}

	public void EnterNote(WalkControl.DanceDirection newNote)
	{
		// Notes are recorded only while an enemy is set.
		if(currentEnemy != null)
		{
			enteredNotes.Add(newNote);
			if(enteredNotes.Count == 1)
			{
				bool wasSuccess = true;
				if(!wasSuccess)
				{
					failedAttempts++;
					currentEnemy.ProceedForward();
					if(failedAttempts == 3)
					{
						BootRobot();
					}
					enteredNotes.Clear();
				}
			}
		}
	}

	void Update()
	{
		// This branch runs before the fight starts. It keeps the centres following the two moving
		// heads so that the pans in SetupLazerFight track them.
		if(currentEnemy != null && lazerSparks[0] == null)
		{
			var oldCenter = conflictCenter;
			var monsterHeadPos = currentEnemy.mouth.position;
			var playerHeadPos = Vector3.Lerp(WalkControl.Instance.eyes[0].position,
				WalkControl.Instance.eyes[1].position, 0.5f);
			conflictCenter = Vector3.Lerp(playerHeadPos, monsterHeadPos, conflictProgress);
			conflictCameraCenter = Vector3.Lerp(playerHeadPos, monsterHeadPos, 0.5f);
			conflictCenterConstant = conflictCameraCenter;
		}
		if(lazerSparks[0] != null)
		{
			// The clamp keeps mash overshoot and Basic's plus or minus 0.2 steps within the 0 to 1
			// range.
			conflictProgress = Mathf.Clamp(conflictProgress, 0f, 1f);
			var oldCenter = conflictCenter;
			var monsterHeadPos = currentEnemy.mouth.position;
			var playerHeadPos = Vector3.Lerp(WalkControl.Instance.eyes[0].position,
				WalkControl.Instance.eyes[1].position, 0.5f);
			conflictCenter = Vector3.Lerp(playerHeadPos, monsterHeadPos, conflictProgress);
			conflictCameraCenter = Vector3.Lerp(playerHeadPos, monsterHeadPos, 0.5f);
			// The meeting point eases toward its target over about 0.3 seconds. refVel carries the
			// damping velocity between frames.
			conflictCenter = Vector3.SmoothDamp(oldCenter, conflictCenter, ref refVel, 0.3f);
			Vector3[] monsterLazerPositions = new Vector3[]{
				currentEnemy.mouth.position,
				conflictCenter
			};
			Vector3[][] playerLazersPositions = new Vector3[][]{
				new Vector3[]{
					WalkControl.Instance.eyes[0].position,
					conflictCenter
				}, 
				new Vector3[]{
					WalkControl.Instance.eyes[1].position,
					conflictCenter
				}
			};
			for(int i = 0; i < 2; i++)
			{
				lazerSparks[i].transform.position = conflictCenter;
			}
			foreach(LineRenderer l in monsterLazer.GetComponentsInChildren<LineRenderer>())
			{
				l.SetPositions(monsterLazerPositions);
				if(l.gameObject.GetComponent<LazerLightning>() != null)
				{
					l.gameObject.GetComponent<LazerLightning>().positions = monsterLazerPositions;
				}
			}
			for(int i = 0; i < 2; i++)
			{
				foreach(LineRenderer l in playerLazers[i].GetComponentsInChildren<LineRenderer>())
				{
					l.SetPositions(playerLazersPositions[i]);
					if(l.gameObject.GetComponent<LazerLightning>() != null)
					{
						l.gameObject.GetComponent<LazerLightning>().positions = playerLazersPositions[i];
					}
				}
			}
			// ConflictResolved destroys the sparks straight away. From the next frame,
			// lazerSparks[0] compares equal to null, so this branch, and with it the resolve, runs
			// only once.
			if(conflictProgress > 0.99f)
			{
				StartCoroutine(ConflictResolved(true));
			}
			if(conflictProgress < 0.01f)
			{
				StartCoroutine(ConflictResolved(false));
			}
			// A new challenge starts only after the previous challenge or mash has cleared
			// waitForChallenge.
			if(!waitForChallenge && conflictInitiated)
			{
				waitForChallenge = true;
				StartCoroutine(IssueChallenge());
			}
			Moona.MRtpcManager.SetRtpc(1004583918, conflictProgress);
		}
		if(WalkControl.player.GetAnyButtonDown())
		{
			waitingForInput = false;
		}
	}

	private IEnumerator ConflictResolved(bool playerWins)
	{
		// Vibration is stopped on every joystick before the explosion triggers its own.
		foreach(Joystick j in WalkControl.player.controllers.Joysticks)
		{
			j.StopVibration();
		}
		conflictDisplay.Play("Disable");
		// The loop handles are stopped and cleared; they are set near the end of SetupLazerFight.
		lazerLoopJettomero.Stop(-1f); lazerLoopJettomero = null;
		lazerLoopMonster.Stop(-1f); lazerLoopMonster = null;
		if(combatTimer != null)
		{
			combatTimer.Stop(-1f);
			combatTimer = null;
		}
		conflictInitiated = false;
		SteadyCam.Instance.ResetShake();
		SteadyCam.Instance.ShakeCamera(0.5f, 1f);
		// The head is made non-kinematic again; SetupLazerFight had made it kinematic.
		WalkControl.Instance.head.GetComponent<Rigidbody>().isKinematic = false;
		for(int i = 0; i < WalkControl.Instance.eyes.Length; i++)
		{
			foreach(ParticleSystem p in WalkControl.Instance.eyes[i].GetComponentsInChildren<ParticleSystem>())
			{
				p.Stop();
			}
		}
		GameObject conflictExplosion = Instantiate(lazerExplosionPrefab, conflictCenter, Quaternion.identity);
		// The explosion points outward from the planet centre through the meeting point.
		conflictExplosion.transform.up = conflictCenter - WalkControl.Instance.landedPlanet.transform.position;
		WalkControl.Instance.TriggerVibration(0.5f, 0.5f, 1, 1);
		foreach(ParticleSystem p in lazerSparks)
		{
			Destroy(p.gameObject);
		}
		foreach(LineRenderer l in playerLazers)
		{
			Destroy(l.gameObject);
		}
		Destroy(monsterLazer.gameObject);
		yield return new WaitForSeconds(0.25f);
		SteadyCam.Instance.SpeedRamp(0.5f, 0.3f, 2f, 0.5f);
		bool storyFollow = false;
		// This is read here because currentEnemy is set to null in the win branch before the
		// dialog choice below.
		bool cloneFight = currentEnemy.jettomeroClone;
		if(playerWins)
		{
			MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_DestroyMonster, true);
			StatsManager.Instance.IncrementStat(StatsManager.StatType.MonstersDestroyed);
			WalkControl.Instance.landedPlanet.GetComponent<TerrainDeformation>().FormCrater(currentEnemy.feetCenter, 1f);
			WalkControl.Instance.landedPlanet.GetComponent<PlanetoidSetup>().monsterDefeated = true;
			if(cloneFight)
			{
				AudioManager.Instance.monsterCloneExplosions.Play(currentEnemy.torso.transform.position, -1f, 1f, 0f);
			}
			else
			{
				AudioManager.Instance.monsterExplosions.Play(currentEnemy.torso.transform.position, -1f, 1f, 0f);
			}
			currentEnemy.Disintegrate();
			currentEnemy = null;
			yield return new WaitForSeconds(2f);
			// A story collectible is awarded only while fewer chapters are available than
			// chapterCount; this also chooses the story dialog later.
			if(StoryManager.Instance.GetChaptersAvailable() < StoryManager.chapterCount)
			{
				storyFollow = true;
				CollectionManager.Instance.AwardNewCollectible(CollectionManager.CollectionType.Story);
			}
			activeIsolator.GetComponent<ConflictIsolator>().CloseIsolator();
			activeIsolator = null;
			MusicManager.Instance.ExitCombat(true);
			yield return new WaitForSeconds(2f);
			SystemManager.Instance.systemBossDefeated = true;
		}
		else
		{
			activeIsolator.GetComponent<ConflictIsolator>().CloseIsolator();
			activeIsolator = null;
			StatsManager.Instance.IncrementStat(StatsManager.StatType.ConflictsLost);
			Debug.Log("The monster wins this time...");
			conflictActive = false;
			MusicManager.Instance.ExitCombat(false);
			// Losing forces the robot to take off and clears the enemy, so Update's pre-fight
			// branch stops.
			BootRobot();
			if(!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.CombatLostTutorialCompleted))
			{
				yield return new WaitForSeconds(1f);
				NotificationUIManager.Instance.ShowFullStopNotification(
				Localization.GetString(NotificationUIManager.Instance.conflictLostNote.tag)
				);
				SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.CombatLostTutorialCompleted, true);
			}
		}
		conflictActive = false;
		if(playerWins)
		{
			// The flag is raised before the victory line is chosen, so callers polling it wait
			// through the following second and the dialog.
			RobotThoughts.waitForDialog = true;
			SteadyCam.Instance.ResetZoom();
			yield return new WaitForSeconds(1f);
			if(storyFollow && !cloneFight)
			{
				if(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
				{
					RobotThoughts.Instance.PlayNewStoryAvailable();
				}
				else
				{
					RobotThoughts.Instance.PlayFirstMonsterVictory();
				}
			}
			else if(cloneFight)
			{
				MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_ClonesDestroyed, true);
				RobotThoughts.Instance.PlayCloneDefeated();
			}
			else if(StoryManager.Instance.GetChaptersUnlocked() < StoryManager.chapterCount 
				|| SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstEndingCompleted))
			{
				RobotThoughts.Instance.PlayMonsterVictory(WalkControl.Instance.landedPlanet.GetComponent<PlanetoidSetup>().threatLevelModifier);
			}
			else
			{
				RobotThoughts.Instance.PlayLifeChoices();
			}
		}
	}

	private void BootRobot()
	{
		// The takeoff happens before the enemy is reset, then the enemy reference is cleared.
		WalkControl.Instance.ForcedTakeoff(true);
		if(currentEnemy != null)
		{
			currentEnemy.ResetToIdle();
		}
		ResetMonster();
	}

	public void ResetMonster()
	{
		// With no enemy, Update skips both duel branches, and EnterNote ignores input.
		currentEnemy = null;
		failedAttempts = 0;
	}

	IEnumerator FirstMonsterInteraction()
	{
		RobotThoughts.Instance.PlayFirstMonsterDialogOne();
		yield return new WaitForEndOfFrame();
		while(RobotThoughts.waitForDialog)
		{
			yield return null;
		}
		// The meeting point jumps to the monster for 4 seconds and then to the player. The change
		// is not smoothed because the sparks do not exist yet.
		conflictProgress = 1f;
		yield return new WaitForSeconds(4f);
		conflictProgress = 0f;
		yield return new WaitForSeconds(0.5f);
		// The second dialog is not awaited here. SetupLazerFight polls the dialog flag after this
		// coroutine returns.
		RobotThoughts.Instance.PlayFirstMonsterDialogTwo();
	}

	IEnumerator CloneInteraction()
	{
		// Story interactions are used in order by the number of clones defeated. Once they run
		// out, a random generic interaction is picked.
		int cloneProgress = SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.ClonesDefeated);
		RobotThoughts.CloneInteraction interaction;
		if(cloneProgress < RobotThoughts.Instance.storyCloneInteractions.Length)
		{
			interaction = RobotThoughts.Instance.storyCloneInteractions[cloneProgress];
		}
		else
		{
			interaction = RobotThoughts.Instance.genericCloneInteractions[UnityEngine.Random.Range(0,
				RobotThoughts.Instance.genericCloneInteractions.Length)];
		}
		foreach(NarrativeThoughtList n in interaction.dialog)
		{
			// The meeting point is placed at the player when the player speaks first in a dialog
			// block, and at the monster otherwise.
			if(n.thoughts[0].speaker == RobotThoughts.DialogSpeaker.Player)
			{
				conflictProgress = 0f;
			}
			else
			{
				conflictProgress = 1f;
			}
			yield return new WaitForSeconds(0.5f);
			RobotThoughts.Instance.TryPlayNarrativeThoughts(n.thoughts, false, null, true);
			yield return new WaitForEndOfFrame();
			while(RobotThoughts.waitForDialog)
			{
				yield return null;
			}
		}
	}
}
