using UnityEngine;

// On a conflict lazer's line: each frame the line crackles between the two ends that ConflictManager sets.
public class LazerLightning : MonoBehaviour
{
    public Vector3[] positions;
    public int segments = 8;
    public float jitter = 0.15f;

    LineRenderer line;

    void Awake()
    {
        line = GetComponent<LineRenderer>();
    }

    void LateUpdate()
    {
        if (positions == null || positions.Length < 2)
        {
            return;
        }

        line.SetVertexCount(segments + 1);
        for (int i = 0; i <= segments; i++)
        {
            Vector3 point = Vector3.Lerp(positions[0], positions[positions.Length - 1], (float)i / segments);
            if (i > 0 && i < segments)
            {
                point += Random.onUnitSphere * jitter;
            }
            line.SetPosition(i, point);
        }
    }
}
