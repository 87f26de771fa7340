/*
 * Registers the sign's colliders and, when the key matches a traffic sign, textures two faces. One
 * face gets the sign's AprilTag image and the other gets a picture chosen by the sign type.
 */
using System.Collections.Generic;
using UnityEngine;

public class SignBehaviour : CollidableElement
{
    public GameObject humanGraphics;
    public GameObject tagGraphics;

    // Start is called before the first frame update
    private void Start()
    {
        base.Start();

        App.Settings.map.TrafficSigns.TryGetValue(key, out TrafficSignEntity tagEntity);

        if (tagEntity != null)
        {
            // Id is zero-padded to five digits, so Id 42 gives "00042", which is joined with the
            // tag family to form the resource path.
            string tag = string.Format("{0}", tagEntity.Id).PadLeft(5, '0');
            Texture2D tagTexture = Resources.Load<Texture2D>("AprilTags/tag" + tagEntity.Family + "_" + tag);
            tagGraphics.GetComponent<MeshRenderer>().material.mainTexture = tagTexture;

            string t = tagEntity.Type;
            if (!type_to_texture.ContainsKey(t))
            {
                AppConsole.LogWarning("Traffic sign '" + t + "' not recognized. Using 'empty'.");
                t = "empty";
            }
            // Unknown types fall back to the name "empty". That name is not a key in the table, so
            // it is used as the texture name itself.
            string textureName = type_to_texture.ContainsKey(t) ? type_to_texture[t] : t;
            Texture2D humanTexture = Resources.Load<Texture2D>("Signs/HumanTextures/" + textureName);
            humanGraphics.GetComponent<MeshRenderer>().material.mainTexture = humanTexture;
        }
    }

    /// <summary>
    /// Maps sign type names from the map to texture file names under Signs/HumanTextures.
    /// </summary>
    private static readonly Dictionary<string, string> type_to_texture = new Dictionary<string, string>()
    {
        {"sign_4_way_intersect","4-way-intersect"},
        {"sign_right_T_intersect","right-T-intersect"},
        {"sign_left_T_intersect","left-T-intersect"},
        {"sign_T_intersect","T-intersect"},
        {"sign_do_not_enter","do-not-enter"},
        {"sign_duck_crossing","duck-crossing"},
        {"sign_no_right_turn","no-right-turn"},
        {"sign_no_left_turn","no-left-turn"},
        {"sign_oneway_right","oneway-right"},
        {"sign_oneway_left","oneway-left"},
        {"sign_pedestrian","pedestrian"},
        {"sign_stop","stop"},
        {"sign_yield","yield"},
        {"sign_t_light_ahead","t-light-ahead"},
        {"sign_parking","parking"},
    };
}
