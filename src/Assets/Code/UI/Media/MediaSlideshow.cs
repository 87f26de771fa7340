/*
 * An image slideshow. PopulateContent stores the textures, builds one page button per texture from
 * a template, and shows the first texture, or the placeholder when the list is empty.
 * SetMediaIndex draws the chosen texture into the canvas Image as a new centered sprite, enlarges
 * that page's button to 1.6x and resets the others to 1x.
 */
using System.Collections.Generic;
using UnityEngine;

public class MediaSlideshow : MonoBehaviour {
	public GameObject header;
	public GameObject body;
	public GameObject canvas;
	public GameObject paginator;
	public GameObject placeholder;

	// Template objects
	public GameObject templatePageBtn;

	// Internal data
    private List<Texture2D> media;
    private List<GameObject> pageBtns;

    public void SetVisibility(bool visibility) {
        this.gameObject.SetActive(visibility);
    }

    public void ClearContent() {
        this.body.SetActive(false);
        this.placeholder.SetActive(true);
    }

    public void PopulateContent(List<Texture2D> data) {
        this.media = data;

        // Delete all page buttons
        
        foreach (var btn in this.paginator.GetChildrenWithComponentRecursively<UnityEngine.UI.Button>()) {
            GameObject.Destroy(btn);
        }

        // Create page buttons

        this.pageBtns = new List<GameObject>(this.media.Count);

        for (int i=0; i < this.media.Count; i++) {
            // Copies the loop variable so each listener captures its own index, not the final
            // value of i.
            int index = i;

            GameObject pageBtn = GameObject.Instantiate(templatePageBtn, paginator.transform);
            var button = pageBtn.AddComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener (() => { this.SetMediaIndex(index); });
            pageBtn.SetActive (true);

            this.pageBtns.Add(pageBtn);
        }

        if (this.media.Count > 0) {
            this.SetMediaIndex(0);

            this.body.SetActive(true);
            this.placeholder.SetActive(false);
        } else {
            this.ClearContent();
        }
    }

    public void SetMediaIndex(int index) {
        // An index outside the media is ignored; for example, index 3 with three textures does
        // nothing.
        if (this.media == null || this.media.Count == 0 || index < 0 || index >= this.media.Count) return;

        // Update canvas graphics

        var canvasUI = this.canvas.GetComponent<UnityEngine.UI.Image>();
        // Each call creates a new sprite that covers the whole texture, with its pivot at the
        // center.
        canvasUI.overrideSprite = Sprite.Create(
            this.media[index], 
            new Rect(0.0f, 0.0f, this.media[index].width, this.media[index].height), 
            new Vector2(0.5f, 0.5f)
        );

        // Update button graphics

        foreach (var pageBtn in this.pageBtns) {
            pageBtn.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        // pageBtns and media are both set only in PopulateContent and have the same count, so any
        // index valid for media is valid here.
        this.pageBtns[index].GetComponent<RectTransform>().localScale = new Vector3(1.6f, 1.6f, 1.6f);
    }
}
