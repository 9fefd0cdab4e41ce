/*
 * Makes a dome building destructible once. A collision from the Player layer or a crater-forming
 * shockwave triggers ExplodeDome, and the destroyed flag stops repeats. The explosion turns off
 * the collider, hides the spire and plays effects. A reactor then blows up and craters the
 * terrain; any other dome shatters its shell into physics shards and awards a part outside
 * conflicts. The dome object is removed two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScienceDome : MonoBehaviour
{
    public GameObject shell;
    public GameObject spire;
    public GameObject explosion;

    bool destroyed = false;

    public bool reactor = false;

    void OnCollisionEnter(Collision other)
    {
        if(other.gameObject.layer == LayerMask.NameToLayer("Player") && !destroyed)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Only shockwave types that form craters destroy the dome.
    /// </summary>
    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        if(shockwaveType.formsCrater && !destroyed)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Does nothing without a shell, and destroyed then stays false. This overload takes no
    /// arguments, so the Destroy calls that pass an object resolve to Unity's Object.Destroy.
    /// </summary>
    void Destroy()
    {
        if(shell != null)
        {
            destroyed = true;
            StartCoroutine(ExplodeDome());
        }
    }

    IEnumerator ExplodeDome()
    {
        GetComponentInChildren<Collider>().enabled = false;
        spire.SetActive(false);
        ParticleManager.Instance.PlayLargeBuildingExplosion(transform);
        AudioManager.Instance.largeExplosion.Play(transform.position);
        WalkControl.Instance.TriggerVibration(0.5f, 0.5f, 0.5f, 0.5f);

        if(reactor)
        {
            ExplodeReactor();
        } else
        {
            SplitMesh();
            if (!ConflictManager.Instance.conflictActive)
            {
                CollectionManager.Instance.AwardNewCollectible(CollectionManager.CollectionType.Part);
            }
        }

        yield return new WaitForSeconds(2f);

        Destroy(gameObject);
    }

    void ExplodeReactor()
    {
        shell.GetComponent<Renderer>().enabled = false;

        GameObject reactorExplosion = Instantiate(WalkControl.Instance.takeoffExplosionPrefab);
        reactorExplosion.transform.position = transform.position;
        reactorExplosion.transform.forward = transform.up;

        // Crater of radius 1 at the dome's position; the feet are retargeted after the terrain
        // changes.
        GetComponentInParent<TerrainDeformation>().FormCrater(transform.position, 1);

        WalkControl.Instance.RetargetFeet();
    }

    /// <summary>
    /// Each triangle of every submesh becomes its own GameObject with three copied vertices, so the
    /// mesh needs a normal and UV for every vertex. The index order 0,1,2,2,1,0 draws both faces.
    /// Shards use the submesh's material and the Shards layer, get a box collider and a light,
    /// gravity-free rigidbody pushed out from the dome centre, and are destroyed after 5 to 10
    /// seconds.
    /// </summary>
    void SplitMesh()
    {
        MeshRenderer rend = shell.GetComponent<MeshRenderer>();
        Mesh m = shell.GetComponent<MeshFilter>().mesh;
        Vector3[] verts = m.vertices;
        Vector3[] normals = m.normals;
        Vector2[] uvs = m.uv;

        for (int submesh = 0; submesh < m.subMeshCount; submesh++)
        {
            int[] indices = m.GetTriangles(submesh);

            for (int i = 0; i < indices.Length; i += 3)
            {
                Vector3[] newVerts = new Vector3[3];
                Vector3[] newNormals = new Vector3[3];
                Vector2[] newUvs = new Vector2[3];

                for (int n = 0; n < 3; n++)
                {
                    int index = indices[i + n];
                    newVerts[n] = verts[index];
                    newUvs[n] = uvs[index];
                    newNormals[n] = normals[index];
                }

                Mesh triangleMesh = new Mesh();
                triangleMesh.vertices = newVerts;
                triangleMesh.normals = newNormals;
                triangleMesh.uv = newUvs;
                triangleMesh.triangles = new int[] { 0, 1, 2, 2, 1, 0 };

                // Shard numbering restarts from zero in each submesh.
                GameObject go = new GameObject("Triangle " + (i / 3));
                go.layer = LayerMask.NameToLayer("Shards");
                go.transform.position = transform.position;
                go.transform.rotation = transform.rotation;

                MeshRenderer r = go.AddComponent<MeshRenderer>();
                r.material = rend.materials[submesh];

                MeshFilter filter = go.AddComponent<MeshFilter>();
                filter.mesh = triangleMesh;

                BoxCollider c = go.AddComponent<BoxCollider>();
                Rigidbody rigii = go.AddComponent<Rigidbody>();
                rigii.AddExplosionForce(1, transform.position, 30);
                rigii.useGravity = false;
                rigii.mass = 0.01f;
                Destroy(go, 5 + Random.Range(0f, 5f));
            }
        }
        rend.enabled = false;
    }
}
