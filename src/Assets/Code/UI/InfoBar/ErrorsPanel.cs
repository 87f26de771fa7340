/*
 * Lists error messages one per line, each prefixed with '> '. Populate rebuilds the text from
 * scratch, and Show and Hide toggle the panel's object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ErrorsPanel : MonoBehaviour {
    public TextMeshProUGUI text;

    public void Populate(List<string> errors) {
        text.text = "";
        foreach (var item in errors) {
            text.text += "> " + item + "\n";
        }
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
