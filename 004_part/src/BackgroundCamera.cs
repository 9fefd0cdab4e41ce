/*
 * Builds the random sky and star backdrops as coroutines, so callers must run them with
 * StartCoroutine. GenerateSkyTexture picks one hue and uses it for the camera background, the sky
 * particles and every child cloud system. It lets the clouds play for three seconds, pauses them,
 * and renders this camera into a 2048 cubemap one face per frame. The cubemap becomes the main
 * camera's Skybox "_Tex" texture. GenerateStarTexture separately fills a 1024 texture with
 * thresholded Perlin noise over many frames and gives it to every renderer under starParticles.
 */
using System.Collections;
using UnityEngine;

public class BackgroundCamera : MonoBehaviour
{
    public static BackgroundCamera Instance;

    Camera gameCamera;

    public ParticleSystem skyParticles;
    public ParticleSystem starParticles;
    public ParticleSystem cloudParticles;

    public Mesh[] cloudMeshes;

    public GameObject backdrop;

    public Texture2D roundedAlpha;

    Texture2D starTex;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        gameCamera = Camera.main;
    }

    public IEnumerator GenerateSkyTexture()
    {
        // One hue feeds all colours here; SystemManager.systemColour uses the same hue at value
        // 0.5 instead of 0.1, so it is brighter than the sky.
        float skyHue = Random.Range(0f, 1f);

        Color skyColour = ColorUtil.FromHSV(skyHue, 0.7f, 0.1f);

        if (SystemManager.Instance)
            SystemManager.Instance.systemColour = ColorUtil.FromHSV(skyHue, 0.7f, 0.5f);

        Color backColour = ColorUtil.FromHSV(skyHue, 0.7f, 0.1f);

        GetComponent<Camera>().backgroundColor = backColour;
        skyParticles.startColor = skyColour;

        ParticleSystem[] clouds = cloudParticles.GetComponentsInChildren<ParticleSystem>(true);

        Mesh cloudMesh = cloudMeshes[Random.Range(0, cloudMeshes.Length)];
        for (int i = 0; i < clouds.Length; i++)
        {
            // Cloud brightness rises with child index. With 4 children, t is 0, 0.25, 0.5 and
            // 0.75, giving values 0.08, 0.11, 0.14 and 0.17. Because the divisor is Length, t
            // stays below 1.
            Color cloudColour = ColorUtil.FromHSV(skyHue, 0.7f, Mathf.Lerp(0.08f, 0.2f, (float)i / (float)(clouds.Length)));
            ParticleSystemRenderer psr = clouds[i].GetComponent<ParticleSystemRenderer>() as ParticleSystemRenderer;
            psr.mesh = cloudMesh;
            ParticleSystem.MainModule module = clouds[i].main;
            module.startColor = cloudColour;
            // Clearing drops particles spawned with the previous mesh and colour, so the capture
            // shows only the new look.
            clouds[i].Clear();

            clouds[i].transform.rotation = SystemManager.RandomRotation();
        }

        GetComponent<Camera>().enabled = true;
        cloudParticles.gameObject.SetActive(true);
        cloudParticles.Play();
        // Three seconds lets the clouds spawn and spread before Pause freezes them for the
        // capture.
        yield return new WaitForSeconds(3f);

        cloudParticles.Pause();

        // Unity objects are not garbage collected, so the previous cubemap is destroyed explicitly
        // before a new one replaces it.
        if (renderedCubemap)
            Destroy(renderedCubemap);

        renderedCubemap = new Cubemap(2048, TextureFormat.RGB24, false);
        renderedCubemap.name = "SkyboxCubemap";

        for (int i = 0; i < 6; i++)
        {
            // Bit i selects one cube face (0 to 5). Rendering one face per frame spreads the cost
            // over six frames.
            var faceMask = 1 << i;

            GetComponent<Camera>().RenderToCubemap(renderedCubemap, faceMask);
            yield return null;
        }

        Camera.main.GetComponent<Skybox>().material.SetTexture("_Tex", renderedCubemap);

        // Waiting for the end of frame lets the last render finish before this camera and the
        // clouds are switched off.
        yield return new WaitForEndOfFrame();

        GetComponent<Camera>().enabled = false;
        cloudParticles.gameObject.SetActive(false);
    }


    Cubemap renderedCubemap;

    public IEnumerator GenerateStarTexture()
    {
        if (starTex)
            Destroy(starTex);

        int texSize = 1024;

        var texture = new Texture2D(texSize, texSize, TextureFormat.RGB24, false);

        float randomX = Random.Range(-1000, 1000);
        float randomY = Random.Range(-1000, 1000);

        // At noiseScale 0.005 the sample coordinate is x / 5.12, so 512 pixels span 100 noise
        // units. The random offsets of up to ±1000 shift which noise region is used. svalueMod
        // gives a much coarser second field (x / 51.2 to x / 512) that masks out areas.
        float noiseScale = Random.Range(0.005f, 0.006f);
        float svalueMod = Random.Range(0.05f, 0.5f);
        float threshold = Random.Range(0.9f, 0.99f);
        float sthreshold = Random.Range(0.4f, 0.5f);

        // Counts pixels, not lines. A batch yields after 4001 pixels, so the 1,048,576 pixels take
        // about 262 frames. With 20000 per batch, it is about 53 frames.
        int linesPerFrame = 4000;

        if (SystemManager.isInit)
            linesPerFrame = 20000;

        int currentLines = 0;

        for (int x = 0; x < texSize; x++)
        {
            for (int y = 0; y < texSize; y++)
            {
                float value = Mathf.PerlinNoise(x / (texSize * noiseScale) + randomX, y / (texSize * noiseScale) + randomY);
                float svalue = Mathf.PerlinNoise(x / (texSize * svalueMod) + randomX, y / (texSize * svalueMod) + randomY);

                // A pixel is white only where the fine noise passes threshold and the coarse noise
                // passes sthreshold; otherwise it is black.
                if (value > threshold && svalue > sthreshold)
                    value = 1;
                else
                    value = 0;

                texture.SetPixel(x, y, new Color(value, value, value));

                currentLines++;

                if (currentLines > linesPerFrame)
                {
                    // Applying per batch uploads the partly filled texture each time it yields.
                    texture.Apply();
                    currentLines = 0;
                    yield return null;
                }
            }
        }

        texture.Apply();
        texture.wrapMode = TextureWrapMode.Repeat;
        starTex = texture;
        starTex.name = "StarTexture";


        // Renderer.material gives each renderer its own material instance, so the texture is set
        // per renderer.
        Renderer[] rends = starParticles.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rends)
        {
            r.material.mainTexture = texture;
            r.transform.rotation = SystemManager.RandomRotation();
        }

        // Clearing this flag signals that the new stars are ready.
        if (SystemManager.Instance)
            SystemManager.Instance.waitingOnNewStars = false;
    }
}
