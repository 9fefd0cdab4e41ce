/*
 * Makes random textures by rendering with this camera. NewGeneratedTexture renders randomized
 * child particle systems into refTex, then shows refTex tiled and rotated on child objects named
 * Quad and renders that into renderTex. The returned Texture2D is filled only later, as a
 * coroutine copies renderTex into it slice by slice over several frames, applies it and clears
 * waitingForRender. Instance points at the last awakened generator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextureGenerator : MonoBehaviour
{
    public static TextureGenerator Instance;

    public GameObject targetObject;
    public RenderTexture refTex;
    public RenderTexture renderTex;
    Camera cam;

    public bool waitingForRender;
    int defaultSize = 1024;

    private void Awake()
    {
        Instance = this;
        cam = GetComponent<Camera>();
    }

    public Texture2D NewGeneratedTexture(float scale = 0)
    {
        // Quads are hidden so the first render captures only particles.
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            if (mr.gameObject.name == "Quad")
            {
                mr.enabled = false;
            }
        }

        foreach (ParticleSystem o in GetComponentsInChildren<ParticleSystem>(true))
        {
            var noise = o.noise;
            noise.scrollSpeed = Random.Range(0, 5f);
            noise.strength = Random.Range(.5f, 10);
            noise.octaveScale = Random.Range(0, 4f);
            noise.remapMultiplier = Random.Range(0, 1f);

            var main = o.main;
            // particleMod trades lifetime against size: at 4, particles live 0.32 to 0.48 seconds
            // and start 0.0625 to 0.125 in size.
            float particleMod = Random.Range(1, 10f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(.08f * particleMod, .12f * particleMod);
            main.startSize = new ParticleSystem.MinMaxCurve(.25f / particleMod, .5f / particleMod);
            o.gameObject.SetActive(true);
        }
        cam.targetTexture = refTex;
        RenderTexture.active = refTex;
        // Camera.Render draws at once, so refTex holds the particle image before the particles are
        // switched off.
        cam.Render();
        
        foreach (ParticleSystem o in GetComponentsInChildren<ParticleSystem>(true))
        {
            o.gameObject.SetActive(false);
        }
        
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            if (mr.gameObject.name == "Quad")
            {
                mr.enabled = true;
                mr.material.mainTexture = refTex;

                // A scale of 0 means a random tiling of 4 to 8.
                float tileScale = scale == 0 ? Random.Range(4, 8f) : scale;
                float tileOffset = Random.Range(-1, 1f);
                mr.material.mainTextureScale = Vector3.one * tileScale;
                mr.material.mainTextureOffset = Vector3.one * tileOffset;

                mr.transform.localEulerAngles = new Vector3(0, 0, Random.Range(0f, 1f) * 360f);
            }
        }
        
        Texture2D outputTexture = new Texture2D(defaultSize, defaultSize);
        cam.targetTexture = renderTex;
        cam.Render();

        if (waitingForRender) {Debug.LogError("We're still rendering out a previous texture... wasn't sure if this would be an issue... :(");}
        StartCoroutine(CompleteRenderingGeneratedTexture(outputTexture));

        return outputTexture;
    }

    IEnumerator CompleteRenderingGeneratedTexture(Texture2D newTex)
    {
        waitingForRender = true;

        // quick fix to render bigger textures. have to pass image through piecewise to GPU
        int renderSteps = 32;

        // Each of the 32 slices is 1024 / 32 = 32 pixels wide, slice i starting at x = 32i.
        int sliceWidth = defaultSize / renderSteps;
        yield return new WaitForEndOfFrame();
        newTex.ReadPixels(new Rect(0, 0, sliceWidth, defaultSize), 0, 0);
        yield return null;

        for (int i = 0; i < renderSteps; i++)
        {
            yield return new WaitForEndOfFrame();
            int xPos = (defaultSize / renderSteps) * i;
            // ReadPixels copies from RenderTexture.active after the frame ends, so the camera's
            // target is made active for each slice and cleared afterwards.
            RenderTexture.active = GetComponent<Camera>().targetTexture;
            newTex.ReadPixels(new Rect(xPos, 0, sliceWidth, defaultSize), xPos, 0);
            RenderTexture.active = null;
            yield return null;
        }
        // Apply uploads the copied pixels; until then the texture returned earlier holds no
        // rendered image.
        newTex.Apply();
        
        waitingForRender = false;
    }

    private void Update()
    {
    }
}
