/*
 * Spawns 5 to 20 rigidbody blobs on a disc around this object and, on each InternalUpdate, pulls
 * any blob more than one unit from its spawn point back toward it. Drifting blobs shrink, and a
 * blob pulled too far is set to zero scale and no longer tracked.
 */
using UnityEngine;

public class PlanetCloud : PlanetChildObject {

	public Rigidbody[] blobs;

	private float blobMaxSize = 0.7f;
	private float cohesionSpeed = 5;
	private float distScale;

	public float cloudSize = 10;

	public Vector3[] blobPos;
	public Vector3 thisPos;

	Vector3 gravDir;
	bool burst;
	Bounds bounds;

	Vector3 vector3one = Vector3.one;
	Vector3 vector3zero = Vector3.zero;

	void Start()
	{
		cloudSize = UnityEngine.Random.Range(5f, 20f);

		var mat = GetComponentInParent<PlanetoidSetup>().localCloudMaterial;
		blobs = new Rigidbody[20];//20 was max value cloudSize would ever get, and not all blobs will be filled with a cloud is size 5
		blobPos = new Vector3[20];

		for (int i = 0; i < (int)cloudSize; i++)
		{
			// The radius is cloudSize / 5, so a size-10 cloud places ten blobs within 2 units of
			// the centre.
			Vector2 circlePoint = UnityEngine.Random.insideUnitCircle * cloudSize / 5;
			var bp = transform.position + transform.right * circlePoint.x + transform.forward * circlePoint.y;
			var blob = Instantiate(PlanetGenerator.Instance.cloudBlobPrefab, bp, SystemManager.RandomRotation());
			blob.transform.parent = transform;
			blob.GetComponent<Renderer>().sharedMaterial = mat;
			blobs[i] = blob.GetComponent<Rigidbody>();
			blobPos[i] = bp;
		}

		//get rid of the extra spaces from blobs/blobPos with max size 20
		System.Array.Resize(ref blobs, (int)cloudSize);
		System.Array.Resize(ref blobPos, (int)cloudSize);

		distScale = cloudSize / 8;

		bounds = GetComponent<Collider>().bounds;

		//init cloud height
		GetComponent<ScaleTransition>().targetScale = new Vector3(1, GetComponentInParent<PlanetoidSetup>().cloudHeight, 1);

	}

	void OnEnable()
	{
		thisPos = transform.position;

		if (transform.parent != null)
		{
			gravDir = (transform.position - transform.parent.position).normalized;
		}
	}

	public override void InternalUpdate(float deltaTime)
	{
		for (int i = 0; i < blobs.Length; i++)
		{
			if (blobs[i] != null)
			{
				Transform blob = blobs[i].transform;

			float distance = Vector3.Distance(blobPos[i], blob.position);
				if (distance > 1){
					Vector3 delta = blobPos[i] - blob.position;
					// The force grows with the square of the distance: a 3-unit gap gives a 9-unit
					// vector before deltaTime and cohesionSpeed are applied.
					blobs[i].AddForce(delta * deltaTime * cohesionSpeed * distance);
						
					// Drag is 4 at 1.5 units and 1 at 3 units.
					blobs[i].drag = 2 / (distance - 1);
						
					// Scale is 0.3 at 3 units and reaches zero at 5.25 units.
					var newScale = blobMaxSize - distance / 7.5f;
					if (newScale > 0){
						blob.localScale = vector3one * newScale;
					}else{
						// Later updates skip null slots.
						blobs[i] = null;
						blob.localScale = vector3zero;
					}
				}
			}
		}
	}
}
