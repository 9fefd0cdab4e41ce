/*
 * Builds randomized ragdoll creatures by mixing body parts from template sets placed as children
 * of the generator. Awake walks each child and adds its named parts to parallel lists, so index i
 * in every list refers to the same template set. GenerateMonster draws indexes from those lists
 * and instantiates the chosen pieces under a new "Monster" root, giving each one a Rigidbody. It
 * then walks the ordered monsterParts table to move each piece onto its parent's attach point and
 * join the two with a CharacterJoint whose settings are copied from jointPrefab. Last, it adds a
 * Monster component and fills in its feet, arms, head, stride and step curves, so Awake must have
 * run before any monster is generated.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterGenerator : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so it holds whichever generator woke last.
	/// </summary>
	public static MonsterGenerator Instance;

	/// <summary>
	/// The skeleton loop gives no joint to a monsterParts entry whose name is listed here; it
	/// reparents that part under its parent's matching child instead, except Mouth, which it skips
	/// entirely.
	/// </summary>
	public static string[] decorativeParts = {"EyeL", "EyeR", "HeadDecoration", "TorsoDecoration", "ArmUpperRightDecoration", "ArmUpperLeftDecoration", "ArmRightDecoration", "ArmLeftDecoration", "HeadLower", "Mouth"};
	//Order is important here, since they're being built based on parent/children placement
	public static MonsterPart[] monsterParts = new MonsterPart[]{
		new MonsterPart("ArmUpperRight", "UpperBody"),
		new MonsterPart("ArmUpperLeft", "UpperBody"),
		new MonsterPart("ArmLeft", "ArmUpperLeft"),
		new MonsterPart("ArmRight", "ArmUpperRight"),
		new MonsterPart("Head", "UpperBody"),
		new MonsterPart("HeadLower", "Head"),
		new MonsterPart("LowerBody", "UpperBody"),
		new MonsterPart("LegUpperLeft", "LowerBody"),
		new MonsterPart("LegUpperRight", "LowerBody"),
		new MonsterPart("LegLeft", "LegUpperLeft"),
		new MonsterPart("LegRight", "LegUpperRight"),
		new MonsterPart("FootLeft", "LegLeft"),
		new MonsterPart("FootRight", "LegRight"),
		new MonsterPart("Mouth", "Head")};

	/// <summary>
	/// One link of the skeleton: a part's name and the name of the part it attaches to.
	/// </summary>
	public class MonsterPart{
		public string partName;
		public string parentName;
		public MonsterPart(string name, string pName){
			partName = name;
			parentName = pName;
		}
	}

	public GameObject testPlanet;
	public GameObject jointPrefab;
	public Material defaultMonsterMaterial;
	public AnimationCurve defaultXStep;
	public AnimationCurve defaultYStep;
	public AnimationCurve defaultZStep;
	public AnimationCurve mouthAnim;
	int monsterCount = 0;
	public UnityEngine.UI.Text monsterCountDisplay;
	public UnityEngine.UI.Text fpsDisplay;
	public GameObject monsterShellPrefab;
	public GameObject monsterTrailPrefab;
	public LayerMask planetLayer;
	private GameObject newMonster;
	/// <summary>
	/// Only instantiated parts whose cleaned name appears here get a BoxCollider.
	/// </summary>
	string[] colliderParts = {"ArmLeft", "ArmRight", "FootLeft", "FootRight", "UpperBody", "Head"};
	/// <summary>
	/// Parts named here get Rigidbody drag 25; every other body part gets 0.5.
	/// </summary>
	string[] highDragParts = {"Head", "UpperBody", "HandLeft", "HandRight"};
	public GameObject jettomeroClone;

	private void Update(){
	}

	/// <summary>
	/// Each direct child must contain every part name looked up below, or FindChild returns null
	/// and .gameObject throws. Each list filled here gains exactly one entry per child, so these
	/// lists have equal length and share indexes.
	/// </summary>
	private void Awake(){
		Instance = this;
		foreach(Transform child in transform){
			headParts.Add(child.FindChild("Head").gameObject);
			headLowerParts.Add(child.FindChild("HeadLower").gameObject);
			upperBodyParts.Add(child.FindChild("UpperBody").gameObject);
			lowerBodyParts.Add(child.FindChild("LowerBody").gameObject);
			rightArmParts.Add(child.FindChild("ArmRight").gameObject);
			rightArmUpperParts.Add(child.FindChild("ArmUpperRight").gameObject);
			leftArmParts.Add(child.FindChild("ArmLeft").gameObject);
			leftArmUpperParts.Add(child.FindChild("ArmUpperLeft").gameObject);
			rightLegUpperParts.Add(child.FindChild("LegUpperRight").gameObject);
			rightLegLowerParts.Add(child.FindChild("LegRight").gameObject);
			leftLegUpperParts.Add(child.FindChild("LegUpperLeft").gameObject);
			leftLegLowerParts.Add(child.FindChild("LegLeft").gameObject);
			rightFootParts.Add(child.FindChild("FootRight").gameObject);
			leftFootParts.Add(child.FindChild("FootLeft").gameObject);
		}
	}

	/// <summary>
	/// Filled per template set in Awake; GenerateMonster picks from these by index.
	/// </summary>
	public List<GameObject> headParts = new List<GameObject>();
	public List<GameObject> headLowerParts = new List<GameObject>();
	public List<GameObject> upperBodyParts = new List<GameObject>();
	public List<GameObject> lowerBodyParts = new List<GameObject>();
	public List<GameObject> rightArmParts = new List<GameObject>();
	public List<GameObject> rightArmUpperParts = new List<GameObject>();
	public List<GameObject> leftArmParts = new List<GameObject>();
	public List<GameObject> leftArmUpperParts = new List<GameObject>();
	public List<GameObject> rightLegUpperParts = new List<GameObject>();
	public List<GameObject> rightLegLowerParts = new List<GameObject>();
	public List<GameObject> leftLegUpperParts = new List<GameObject>();
	public List<GameObject> leftLegLowerParts = new List<GameObject>();
	public List<GameObject> rightFootParts = new List<GameObject>();
	public List<GameObject> leftFootParts = new List<GameObject>();
	public List<GameObject> rightHandParts = new List<GameObject>();
	public List<GameObject> leftHandParts = new List<GameObject>();
	public List<GameObject> rightEyeParts = new List<GameObject>();
	public List<GameObject> leftEyeParts = new List<GameObject>();

	public List<GameObject> headDecorationParts = new List<GameObject>();
	public List<GameObject> rightUpperArmDecorationParts = new List<GameObject>();
	public List<GameObject> leftUpperArmDecorationParts = new List<GameObject>();
	public List<GameObject> rightArmDecorationParts = new List<GameObject>();
	public List<GameObject> leftArmDecorationParts = new List<GameObject>();
	public List<GameObject> torsoDecorationParts = new List<GameObject>();

	/// <summary>
	/// Returns the assigned reference itself; nothing is instantiated.
	/// </summary>
	public GameObject GenerateClone(){
		return jettomeroClone;
	}
	public GameObject GenerateMonster(){
		// Every chosen part becomes a direct child of this root, which the name lookups with
		// FindChild below depend on.
		newMonster = new GameObject("Monster");
		newMonster.transform.position = transform.position;
		newMonster.layer = LayerMask.NameToLayer("Monster");

		List<GameObject> bodyParts = new List<GameObject>();
		List<GameObject> decorationParts = new List<GameObject>();
		// Only the upper body spawns at the root position; the skeleton loop moves the other parts
		// later.
		bodyParts.Add(Instantiate(upperBodyParts[Random.Range(0,upperBodyParts.Count)], newMonster.transform.position, Quaternion.identity) as GameObject);
		bodyParts.Add(Instantiate(lowerBodyParts[Random.Range(0,lowerBodyParts.Count)]) as GameObject);
		// One index serves both Head and HeadLower, so the lower head piece always comes from the
		// same template set as the head.
		int headIndex = Random.Range(0, headParts.Count);
		bodyParts.Add(Instantiate(headParts[headIndex]) as GameObject);
		decorationParts.Add(Instantiate(headLowerParts[headIndex]) as GameObject);
		//Kinda tricky to pick arms that don't conflict
		//We can start by getting arms for and roll defeat them if an arm with that index doesn't have an upper counterpart (different model)
		int randRightArmIndex = Random.Range(0, rightArmParts.Count);
		// The left arm reuses the right-side indexes, so both arms match each other, while forearm
		// and upper arm may come from different template sets.
		int randRightUpperArmIndex = Random.Range(0, rightArmUpperParts.Count);
		bodyParts.Add(Instantiate(rightArmParts[randRightArmIndex]) as GameObject);
		bodyParts.Add(Instantiate(rightArmUpperParts[randRightUpperArmIndex]) as GameObject);
		bodyParts.Add(Instantiate(leftArmParts[randRightArmIndex]) as GameObject);
		bodyParts.Add(Instantiate(leftArmUpperParts[randRightUpperArmIndex]) as GameObject);
		

		// Legs are mirrored the same way: upper and lower leg indexes are drawn independently but
		// applied to both sides, and one foot index serves both feet.
		int randLeftLegIndex = Random.Range(0, leftLegUpperParts.Count);
		int randLeftLegLowerIndex = Random.Range(0, leftLegLowerParts.Count);
		int randRightFootCommonIndex = Random.Range(0, rightFootParts.Count);
		//right leg parts match left
		bodyParts.Add(Instantiate(leftLegUpperParts[randLeftLegIndex]) as GameObject);
		bodyParts.Add(Instantiate(leftLegLowerParts[randLeftLegLowerIndex]) as GameObject);
		bodyParts.Add(Instantiate(rightLegUpperParts[randLeftLegIndex]) as GameObject);
		bodyParts.Add(Instantiate(rightLegLowerParts[randLeftLegLowerIndex]) as GameObject);
		bodyParts.Add(Instantiate(rightFootParts[randRightFootCommonIndex]) as GameObject);
		bodyParts.Add(Instantiate(leftFootParts[randRightFootCommonIndex]) as GameObject);
		
		foreach(GameObject part in bodyParts){
			part.transform.localRotation = Quaternion.identity;
			// Instantiate appends "(Clone)"; stripping it lets the highDragParts, colliderParts
			// and FindChild lookups match plain part names.
			part.name = part.name.Replace("(Clone)", string.Empty);
			part.transform.parent = newMonster.transform;

			Rigidbody rb = part.AddComponent<Rigidbody>();
			rb.useGravity = false;
			//Handle drag
			if(System.Array.IndexOf(highDragParts, part.name) > -1){
				rb.drag = 25;
			}else{
				rb.drag = 0.5f;
			}

			// Stops at the first match, so a part gets at most one BoxCollider.
			foreach(string name in colliderParts){
				if(part.name == name){
					part.AddComponent<BoxCollider>();
					break;
				}
			}
			part.layer = LayerMask.NameToLayer("Monster");
		}

		//Unparented
		foreach(GameObject part in decorationParts){
			// Only HeadLower is in this list; it gets no Rigidbody or collider and is attached to
			// the head's slot in the skeleton loop.
			part.name = part.name.Replace("(Clone)", string.Empty);
			part.transform.parent = newMonster.transform;
		}

		//Need to do thos after all the monster parts are created or it interferes with the audio lister loudness checks
		newMonster.transform.FindChild("UpperBody").gameObject.AddComponent<RigidbodyInfo>();
		
		//Regardless of whether this is the first monster or not, have this system do something
		if(StoryManager.Instance){
			// Lerp(1, 2.5, 0.5) is always 1.75, so every monster built while a StoryManager exists
			// is scaled to 1.75 times its size.
			newMonster.transform.localScale *= Mathf.Lerp(1,2.5f, 0.5f);
		}
		
		//Reattach in the program since the parts don't align properly in the editor, and instantiation doesn't hold correctly
		SoftJointLimit sjlPos;
		sjlPos = new SoftJointLimit();
		sjlPos.limit = 3f;
		SoftJointLimit sjlRot;
		sjlRot = new SoftJointLimit();
		sjlRot.limit = 30f;
		
		//Create skeleton
		foreach(MonsterPart mp in monsterParts){
			// Names absent from decorativeParts get a physical joint to their parent.
			if(System.Array.IndexOf(decorativeParts, mp.partName) == -1){
				GameObject part = newMonster.transform.FindChild(mp.partName).gameObject;
				GameObject parentPart = newMonster.transform.FindChild(mp.parentName).gameObject;
				// The parent instance carries a child named after this part that marks where it
				// attaches; moving the part there first means the zero anchor below sits at that
				// point.
				part.transform.position = parentPart.transform.FindChild(mp.partName).position;

				CharacterJoint partJoint = part.AddComponent<CharacterJoint>();
				// Connects to the parent's Rigidbody added in the body-part loop.
				partJoint.connectedBody = parentPart.GetComponent<Rigidbody>();
				partJoint.anchor = Vector3.zero;
				partJoint.enablePreprocessing = false;
				// jointPrefab needs a child with each jointed part's name carrying a
				// CharacterJoint; its axes, springs and limits are copied field by field.
				CharacterJoint referenceJoint = jointPrefab.transform.FindChild(mp.partName).GetComponent<CharacterJoint>();
				partJoint.axis = referenceJoint.axis;
				partJoint.swingAxis = referenceJoint.swingAxis;
				partJoint.twistLimitSpring = referenceJoint.twistLimitSpring;
				partJoint.lowTwistLimit = referenceJoint.lowTwistLimit;
				partJoint.highTwistLimit = referenceJoint.highTwistLimit;
				partJoint.swingLimitSpring = referenceJoint.swingLimitSpring;
				partJoint.swing1Limit = referenceJoint.swing1Limit;
				partJoint.swing2Limit = referenceJoint.swing2Limit;
			}else{
				//Decorative parts handled seperatly, since they do not have a physics component.
				//We're also reusing the list for the skeleton, so need to make sure we don't include it here
				if(mp.partName != "Mouth"){
					GameObject part = newMonster.transform.FindChild(mp.partName).gameObject;
					// The slot is the Head instance's own child named HeadLower; the decoration is
					// moved under it before ZeroOutTransform is applied.
					GameObject parentPart = (newMonster.transform.FindChild(mp.parentName) as Transform).FindChild(mp.partName).gameObject;;
					part.transform.parent = parentPart.transform;
					SystemManager.ZeroOutTransform(part.transform);
				}
			}
		}

		//Setup movement holders
		Monster monsterControl = newMonster.AddComponent<Monster>();
		// Index 0 is the left foot and 1 the right, while arms are the reverse: 0 right, 1 left.
		monsterControl.feet = new GameObject[2];
		monsterControl.feet[1] = newMonster.transform.FindChild("FootRight").gameObject;
		monsterControl.feet[0] = newMonster.transform.FindChild("FootLeft").gameObject;
		monsterControl.arms = new GameObject[2];
		monsterControl.arms[0] = newMonster.transform.FindChild("ArmRight").gameObject;
		monsterControl.arms[1] = newMonster.transform.FindChild("ArmLeft").gameObject;
		monsterControl.head = newMonster.transform.FindChild("Head").gameObject;

		//Determine offset
		Bounds objectBounds = monsterControl.feet[0].GetComponent<Renderer>().bounds;
		Vector3 footBottomPoint = objectBounds.min;
		monsterControl.footToGroundOffset = monsterControl.feet[0].transform.position.y - footBottomPoint.y - 0.1f;
		//Setup stride lengths
		float strideLength = Vector3.Distance(newMonster.transform.FindChild("FootRight").position, newMonster.transform.FindChild("LegUpperRight").position);
		monsterControl.strideLength = strideLength * 0.8f;
		monsterControl.strideSpeed = strideLength / 2;//2 might be too fast...
		//Set feet to be kinematic after collision matrix work is done, so that the monster is able to properly set its collision radius
		foreach(GameObject foot in monsterControl.feet){
			foot.GetComponent<Rigidbody>().isKinematic = true;
		}
		//Load in stride curve, feet keyframing
		monsterControl.xStep = defaultXStep;
		monsterControl.yStep = defaultYStep;
		monsterControl.zStep = defaultZStep;
		return newMonster;
	}
}
