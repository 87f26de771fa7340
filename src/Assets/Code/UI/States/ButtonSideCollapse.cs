/*
 * Button that toggles a side panel listing strings; once collapsed by the toggle it bounces.
 * PopulateData sets the counter to the item count and rebuilds the text as one bulleted line per
 * item.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ButtonSideCollapse : MonoBehaviour {
    public GameObject sidePanel;
    public TextMeshProUGUI counter;
    public TextMeshProUGUI text;
    public BouncingScale bounceScale;
    
    private List<string> data;

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void ToggleExpand() {
        if (sidePanel.activeSelf) {
            sidePanel.SetActive(false);
            bounceScale.bounce = true;
        } else {
            sidePanel.SetActive(true);
            bounceScale.bounce = false;
        }
    }

    public void PopulateData(List<string> content) {
        this.data = content;
        counter.text = content.Count.ToString();
        // Cleared first so repeated calls replace the list instead of appending.
        text.text = "";
        content.ForEach(item => {
            text.text += "• " + item + "\n";
        });
    }
}
