/*
 * Labels the icon with its KeyCode's enum name, leaving the text unchanged for KeyCode.None.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeystrokeIconBehavior : MonoBehaviour {
    public KeyCode keyCode;
    public Text textUI;

    private void Start() {
        if (keyCode != KeyCode.None) {
            this.textUI.text = this.keyCode.ToString();
        }
    }
}
