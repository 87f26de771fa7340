/*
 * A key/value table that shows a placeholder when empty and rebuilds its rows from a dictionary on
 * each PopulateTable. After populating it sets the ContentSizeFitter's vertical fit to
 * Unconstrained, and the next Update restores PreferredSize. This toggle makes the fitter
 * recompute the height.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InspectorTable : MonoBehaviour {
    public GameObject body;
    public GameObject placeholder;

    private Object tableRowPrefab;

    private void Start() {
        this.tableRowPrefab = Resources.Load("UI/KeyValueTableRow", typeof(GameObject));
    }

    public void SetVisibility(bool visibility) {
        this.gameObject.SetActive(visibility);
    }

    public void ClearTable() {
        foreach (Transform child in this.body.transform) {
            // Destroy takes effect at the end of the frame, so old rows stay children briefly
            // while the new rows are added.
            Destroy(child.gameObject);
        }
        this.placeholder.SetActive(true);
        this.body.SetActive(false);
    }

    public void PopulateTable(Dictionary<string, string> data) {
        ClearTable();

        foreach (var pair in data) {
            var go = Instantiate(this.tableRowPrefab, this.body.transform) as GameObject;
            go.GetComponent<KeyValueTableRow>().key.text = pair.Key;
            go.GetComponent<KeyValueTableRow>().value.text = pair.Value;
        }
        this.placeholder.SetActive(false);
        this.body.SetActive(true);

        // Force refreshing content size fitter.
        this.gameObject.GetComponent<ContentSizeFitter>().verticalFit 
            = ContentSizeFitter.FitMode.Unconstrained;
    }

    public void Update()
    {
        var fitter = this.gameObject.GetComponent<ContentSizeFitter>();
        if (fitter.verticalFit == ContentSizeFitter.FitMode.Unconstrained) {
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }
}
