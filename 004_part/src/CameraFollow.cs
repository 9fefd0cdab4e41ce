using UnityEngine;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class CameraFollow : MonoBehaviour {

	public float followSpeed = 15f;

	public Transform target;

	private float heightFromGround = 8f;
	private float heightFromGroundMin = 5f;
	private float heightFromGroundMax = 15f;

	public Transform flightTarget;

	public float safeDistanceFromPlayer = 15f;

	public float conflictTilt = 0.6f;
	public float conflictHeight = 2f;
	public float preConflictTilt = 0.6f;
	public float preConflictHeight = 2f;

	public bool floating = true;

	public Transform lookat;

	public bool boosting = false;

	public Vector3 gravDir;

	public static CameraFollow Instance;
	private Vector3 zero;

	private bool hardCut = false;

	public bool inTransition;

	public LayerMask raycastMask;

	private float spinDamper;

	public float spinDamperAccel = 3f;
	
	private float xAxis;
	private float yAxis;
	private float zAxis;
	private float wAxis;

	private Camera cam;

	void Awake(){
		Instance = this;
		cam = GetComponent<Camera>();
	}

	public void ShakeCamera(float shakeMagnitude, float duration){
		StartCoroutine(CameraShake(shakeMagnitude, duration));
	}

	public void HardCut(Vector3 newPosition){
		Vector3 offset = SteadyCam.Instance.transform.position - transform.position;
		transform.position = newPosition;
		SteadyCam.Instance.transform.position = newPosition + offset;
		hardCut = true;
	}

	IEnumerator CameraShake(float shakeMagnitude, float duration){
		float shakeTimer = duration;
		while(shakeTimer > 0){
			transform.position += Random.onUnitSphere * shakeMagnitude * shakeTimer;
			shakeTimer -= Time.deltaTime;
			yield return null;
		}
	}

	public IEnumerator TransitionToLand(GameObject newPlanet){
		inTransition = true;
		yield return null;

		float transitionTime = WalkControl.landingSpeed*2;
		float transitionTimer = 0;

		Vector3 startPos = transform.position;

		Vector3 offsetFromCharacter = transform.up * 8;

		Vector3 cameraUp = transform.up;

		Vector3 perpendicular = Vector3.Cross(-WalkControl.Instance.gravDir, WalkControl.Instance.gravDir);
		perpendicular = cameraUp;
		Vector3 targetPos = Vector3.zero;
		RaycastHit hit;
		if(Physics.Raycast(WalkControl.Instance.hips.transform.position, WalkControl.Instance.gravDir, out hit, 100, raycastMask)){
			targetPos = hit.point - WalkControl.Instance.gravDir*5 - perpendicular*10;
		}

		//check that we won't see into the distance
		Vector3 dirToTarget = (targetPos - transform.position).normalized;
		if(Physics.Raycast(transform.position, dirToTarget, out hit, 1000, raycastMask)){
			targetPos = hit.point - dirToTarget*3;
		}

		while (transitionTimer < 1){
			transitionTimer += (Time.deltaTime/transitionTime);

			Quaternion currentRot = transform.rotation;
			transform.LookAt(WalkControl.Instance.feetCenter, -WalkControl.Instance.gravDir);

			transform.position = Vector3.Lerp(startPos, targetPos, transitionTimer);
			yield return null;
		}
		inTransition = false;
	}

	void PivotCamera(float direction){
		if(WalkControl.Instance.launchTimer == 0){
			transform.RotateAround(WalkControl.Instance.feetCenter, WalkControl.Instance.gravDir, direction * Time.deltaTime*50);
		}
		else{
			float dirDiff = Vector3.Angle(WalkControl.Instance.hips.transform.forward, -transform.forward);
			float checkRightDiff = Vector3.Dot(WalkControl.Instance.hips.transform.forward, transform.right);
			if(dirDiff > 5){
				float targetDirection = 1;
				if(checkRightDiff < 0){
					targetDirection = -1;
				}
				transform.RotateAround(WalkControl.Instance.feetCenter, WalkControl.Instance.gravDir, dirDiff * Time.deltaTime*5*targetDirection);
			}
		}
	}

	public void ForceNewRotation(Vector3 newLookDirection){
		transform.position = WalkControl.Instance.feetCenter - newLookDirection*5;
		transform.rotation = Quaternion.LookRotation(newLookDirection, -WalkControl.Instance.gravDir);
	}

	void Update () {

		//if we are currently in free cam, don't allow normal camera controls
		if(SteadyCam.Instance.overrideCameraControls){
			return;
		}

		float dT = Time.deltaTime;

		if(!SystemManager.isWarping){
			xAxis = WalkControl.player.GetAxis("xaxis");
			yAxis = -WalkControl.player.GetAxis("yaxis");
			wAxis = WalkControl.player.GetAxis("waxis");
			zAxis = WalkControl.player.GetAxis("zaxis");
		}
		else{
			yAxis = 0;
			xAxis = 0;
			zAxis = 0;
			wAxis = 0;
		}

		if(!floating && !inTransition){

			wAxis *= SettingsManager.invertHorizontalPlanet ? -1 : 1;

			if(Mathf.Abs(wAxis) < 0.5f) { wAxis = 0; }
			else { spinDamper += Time.deltaTime*spinDamperAccel; }
			if(wAxis == 0) { spinDamper = 0; }

			float camPivotSpeed = 2;
			PivotCamera(wAxis*camPivotSpeed*Mathf.Clamp(2-spinDamper, 1, 2));

			//if we are in standard mode, we should rotate based on the planet position
			gravDir = (transform.position - WalkControl.Instance.landedPlanet.transform.position).normalized;

			//get vectors
			Vector3 targetAxis = transform.position-WalkControl.Instance.feetCenter;
			Vector3 upDir = -Vector3.zero;

			float launchNorm = WalkControl.Instance.launchTimer;

			float rotTransitionT = Quaternion.Angle(transform.rotation, target.rotation)/5;
			float posTransitionT = Vector3.Distance(transform.position, target.position)/10;

			Quaternion defaultRotation = Quaternion.LookRotation(-targetAxis, gravDir);

			//move the camera in/out to stay close to the player
			float camDist = Vector3.Distance(transform.position, WalkControl.Instance.feetCenter);

			if(camDist <= safeDistanceFromPlayer){
				transform.position += targetAxis.normalized*dT*10;
			}
			else if(camDist > safeDistanceFromPlayer + 5){
				transform.position -= targetAxis.normalized*dT*10;
			}

			//base the height from the ground on distance, not angle
			RaycastHit hit;
			if(Physics.Raycast(transform.position, -gravDir, out hit, 100, raycastMask)){
				transform.position = hit.point + gravDir.normalized*heightFromGround;
			}
			else{
				Debug.LogError("CameraFollow wasn't able to hit the planet for its raycast... this is very bad");
			}

			//override to look at player
			transform.rotation = Quaternion.LookRotation(-targetAxis + gravDir*Mathf.Min(1, SteadyCam.Instance.zoomDistance) , gravDir);

			//while in conflict we should override our orbiting system, and place the camera at the position of most interest
			//this may be in the middle of the two "duelers"
			if(ConflictManager.Instance.conflictActive){
				float conflictNorm = Mathf.Abs(0.5f-ConflictManager.Instance.conflictProgress);
				int dirMod = ConflictManager.Instance.conflictProgress > 0.5f ? 1 : -1;
				Vector3 conflictTarget = ConflictManager.Instance.conflictCameraCenter;

				conflictTarget = conflictTarget - (conflictTarget - WalkControl.Instance.landedPlanet.transform.position).normalized*2;

				Vector3 conflictDir = (conflictTarget - WalkControl.Instance.landedPlanet.transform.position).normalized;
				Vector3 conflictAttackDir = ConflictManager.Instance.conflictDirection;
				Vector3 conflictSideNormal = Vector3.Cross(conflictAttackDir.normalized, conflictDir.normalized);

				float rotAngle = 135;

				float height = preConflictHeight;
				float tilt = preConflictTilt;
				if(ConflictManager.Instance.conflictInitiated){
					height = conflictHeight;
					tilt = conflictTilt;
				}


				conflictSideNormal = Quaternion.AngleAxis(rotAngle * conflictNorm * ConflictManager.Instance.conflictSide * dirMod, conflictDir) * conflictSideNormal;

				transform.position = Vector3.Lerp(ConflictManager.Instance.conflictCenterConstant, conflictTarget, conflictNorm) + conflictDir * height;


				//a dirMod of -1 if on the non-ai side in order to make the camera shoot behind
				transform.rotation = Quaternion.LookRotation(conflictSideNormal - conflictDir*tilt, conflictDir);
			}
		}
		else if(!inTransition && !hardCut){
			float speed = WalkControl.Instance.hips.GetComponent<Rigidbody>().velocity.magnitude;

			float mod = followSpeed;
			if(SteadyCam.Instance.wideView){
				mod = followSpeed * 10;
			}

			transform.rotation = Quaternion.Lerp(transform.rotation, flightTarget.rotation, dT*mod/10*followSpeed);;
			transform.position = Vector3.Lerp (transform.position, flightTarget.position, dT * followSpeed*100);
		}

		hardCut = false;
	}
}
