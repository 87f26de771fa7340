using System.Collections.Generic;
using UnityEngine;

public class StreetLightBehavior : CollidableElement
{
    public List<Light> lights = new List<Light>();

    // Start is called before the first frame update
    private void Start()
    {
        base.Start();

        for (int i = 0; i < lights.Count; i++)
        {
            lights[i].intensity = 0;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Reapplied every frame, so changes to map Lights take effect live. A light with no
        // "<key>/light_<i>" entry is turned off.
        for (int i = 0; i < lights.Count; i++)
        {
            Light l = lights[i];
            // turn all lights down, we will set the ones we use after
            l.intensity = 0;
            string k = string.Format("{0}/light_{1}", key, i);
            if (App.Settings.map.Lights.ContainsKey(k))
            {
                LightEntity le = App.Settings.map.Lights[k];
                l.color = Colors.GetColor(le.Color.Trim());
                l.intensity = le.Intensity;
                l.range = le.Range;
            }
        }
    }
}
