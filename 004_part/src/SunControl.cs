/*
 * Runs the sun's lights, its ambience loop and what happens when objects touch it. When the
 * player's body touches the sun, SunDive freezes the hips and pulls the camera back, then throws
 * the player outward and restores control. A satellite that touches it triggers a spray and is
 * destroyed. FadeSunForWarp and SwitchLight adjust the lighting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SunControl : MonoBehaviour
{
    public static SunControl Instance;

    private Transform player;
    public Light pointLight;
    public Light directionalLight;

    public ParticleSystem sunSpray;
    private bool insideSun = false;
    private Transform camera;

    public Material skyboxMaterial;

    public Transform ambiencePivot;

    float fadeTimer = 1.0f;

    MHandle ambienceLoop;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // With SystemManager.isInit false, the ambience starts here when the object is enabled;
        // with it true, it starts in Start instead. OnDisable stops the handle from either path.
        if (!SystemManager.isInit)
        {
            ambienceLoop = AudioManager.Instance.sunAmbience.Play(ambiencePivot.GetChild(0), -1);
        }
    }

    private void OnDisable()
    {
        ambienceLoop.Stop();
    }

    void Start ()
    {
        player = WalkControl.Instance.hips.transform;

        camera = SteadyCam.Instance.transform;

        if (SystemManager.isInit)
        {
            ambienceLoop = AudioManager.Instance.sunAmbience.Play(ambiencePivot.GetChild(0), -1);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the player's LowerBody, through a non-trigger collider, outside a warp and not
        // already diving, starts a dive; insideSun blocks repeat entries until the dive ends.
        if (other.tag == "Player" && other.gameObject.name == "LowerBody" && !other.isTrigger && !SystemManager.isWarping && !insideSun)
        {
            insideSun = true;
            StartCoroutine(SunDive());
        }

        if (other.gameObject.GetComponent<Satelite>() != null)
        {
            sunSpray.transform.position = other.transform.position;
            // The spray points outward from the sun's centre through the impact point, and the
            // satellite is destroyed 0.2 seconds later.
            sunSpray.transform.forward = other.transform.position - transform.position;
            sunSpray.Play();

            Destroy(other.gameObject,0.2f);
        }
    }

    IEnumerator SunDive()
    {
        AudioManager.Instance.enterSun.Play2D();

        WalkControl.Instance.canBoost = false;
        SteadyCam.Instance.OverrideControl(true);

        Vector3 diveDir = (WalkControl.Instance.hips.transform.position - transform.position).normalized;
        sunSpray.transform.position = WalkControl.Instance.hips.transform.position;
        sunSpray.transform.forward = diveDir;
        sunSpray.Play();

        yield return new WaitForSeconds(0.3f);

        // The hips are made kinematic, holding the player still while the camera is moved
        // directly.
        WalkControl.Instance.hips.GetComponent<Rigidbody>().isKinematic = true;

        float timer = 0.0f;
        // timer grows by deltaTime/2, so the loop lasts about 2 seconds. The backward speed ramps
        // from 0 to 100 units per second, moving the camera about 100 units in total.
        while (timer < 1.0f)
        {
            timer += Time.deltaTime / 2.0f;
            SteadyCam.Instance.transform.position += SteadyCam.Instance.transform.forward * -100.0f * Time.deltaTime * timer;
            yield return null;
        }

        WalkControl.Instance.hips.GetComponent<Rigidbody>().isKinematic = false;
        // The impulse throws the player back out along the sun-centre-to-hips direction taken when
        // the dive began.
        WalkControl.Instance.hips.GetComponent<Rigidbody>().AddForce(diveDir * 500.0f,ForceMode.Impulse);

        sunSpray.Play();

        AudioManager.Instance.exitSun.Play2D();

        SteadyCam.Instance.OverrideControl(false);
        // insideSun is cleared before the 2-second wait, so a new dive can start while boost is
        // still disabled.
        insideSun = false;
        yield return new WaitForSeconds(2.0f);
        WalkControl.Instance.canBoost = true;
        MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_SunDive);
    }

    void Update()
    {
        // Keeps the pivot, and the ambience source under it, turned toward the camera every frame.
        ambiencePivot.LookAt(camera.position);
    }

    public void SwitchLight(bool useDirectional)
    {
        // Exactly one of the two lights is enabled at a time.
        pointLight.enabled = !useDirectional;
        directionalLight.enabled = useDirectional;
    }

    public void FadeSunForWarp(bool fadeIn)
    {
        float targetIntensity = 0.0f;

        if (fadeIn)
        {
            targetIntensity = 8.0f;
        }

        StartCoroutine(FadeSun(targetIntensity));
    }

    IEnumerator FadeSun(float targetIntensity)
    {
        float startIntensity = pointLight.intensity;

        float timer = 0.0f;
        while (timer < 1.0f)
        {
            // fadeTimer is the fade length in seconds. Mathf.Lerp clamps its factor, so the last
            // step lands exactly on the target even when timer passes 1; FadeSunForWarp targets 8
            // to fade in or 0 to fade out.
            timer += Time.deltaTime / fadeTimer;
            pointLight.intensity = Mathf.Lerp(startIntensity, targetIntensity, timer);
            yield return null;
        }
    }
}
