/*
 * Drives one marker object. Refresh stores new data and sets a flag, and the next Update applies
 * its scale and mesh colors once. Show, Hide and Remove act on the game object at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class MarkerBehavior : MonoBehaviour {
    public string key;
    public MarkerEntity.MarkerType type;
    public List<MeshRenderer> coloredMeshes;

    private MarkerEntity data;
    private bool needsRefresh = false;

    public void Show() {
        this.gameObject.SetActive(true);
    }

    public void Hide() {
        this.gameObject.SetActive(false);
    }

    public void Remove() {
        Object.Destroy(this.gameObject);
    }

    public void Refresh(MarkerEntity newData) {
        this.data = newData;
        this.needsRefresh = true;
    }

    protected virtual void Update()
    {
        // The flag is cleared here, so several Refresh calls between frames apply only the last
        // data.
        if (!this.needsRefresh) return;
        this.needsRefresh = false;

        this.gameObject.transform.localScale = data.Scale.ToUnity();
        
        foreach (var mesh in this.coloredMeshes) {
            mesh.material.color = data.Color;
        }
    }
}
