/*
 * Sets a URP volume's bloom threshold from the sun's X rotation. Start caches the profile's Bloom
 * override, and Update reapplies the value every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Nature : MonoBehaviour
{
    public GameObject sun;
    public Volume postProcessingVolume;

    private Bloom bloomEffect;

    private readonly float[] bloomThrRange = new float[2] {3.6f, 4.8f};

    void Start()
    {
        if (postProcessingVolume.profile.TryGet(out Bloom b))
        {
            bloomEffect = b;
        }

        SetupEnvironment();
    }

    void SetupEnvironment()
    {
        // Normalize to range [0, 360]
        float angle = sun.transform.rotation.eulerAngles.x;
        angle = angle < 0f ? angle + 360 : angle;

        // For example, angle 270 gives adjustedTime 0 and threshold 3.6, and angle 300 gives 0.167
        // and threshold 4.0. Any angle from 0 up to 270 yields 4.8 or more, which is clamped to
        // 4.8.
        float adjustedTime = (angle+90)/360f;
        adjustedTime -= Mathf.Floor(adjustedTime);
        adjustedTime *= 2;

        // Normalize to range [bloomThrRange[0], bloomThrRange[1]]
        if(bloomEffect)
        {
            var diff = bloomThrRange[1] - bloomThrRange[0];
            float normalizedTime = 2 * (-adjustedTime + 0.5f);
            float adjustedBloomThr = (bloomThrRange[1] - (normalizedTime*diff));
            bloomEffect.threshold.value = Mathf.Clamp(adjustedBloomThr, bloomThrRange[0], bloomThrRange[1]);
        }
    }

    void Update()
    {
        SetupEnvironment();
    }
}
