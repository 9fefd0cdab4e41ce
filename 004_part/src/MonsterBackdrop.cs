/*
 * Zigzags across the camera view in unscaled time: it starts at the left edge, halfway up and 25
 * units ahead, moves right, then alternately up or down, changing heading every 0.1–0.4 seconds
 * forever.
 */
using UnityEngine;
using System.Collections;

public class MonsterBackdrop : MonoBehaviour {

	void OnEnable()
	{
		transform.position = SteadyCam.Instance.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0,0.5f,25f));
		transform.forward = SteadyCam.Instance.transform.right;
		StartCoroutine(DrawBackdrop());
	}

	IEnumerator DrawBackdrop()
	{
		float speed = 60f;
		bool horizontal = true;
		int verticalDir = 1;

		while(true)
		{
			float timeToDirChange = Random.Range(0.1f, 0.4f);
			while(timeToDirChange > 0)
			{
				// Unscaled time keeps it moving while timeScale is zero.
				transform.position += transform.forward * Time.unscaledDeltaTime * speed;
				timeToDirChange -= Time.unscaledDeltaTime;
				yield return null;
			}

			if (horizontal)
			{
				transform.forward = SteadyCam.Instance.transform.up * verticalDir;
				horizontal = false;
			}

			else
			{
				transform.forward = SteadyCam.Instance.transform.right;
				verticalDir *= -1;
				horizontal = true;
			}
			yield return null;
		}
	}
}
