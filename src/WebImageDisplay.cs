/*
 * Shows a web image on an NGUI UITexture. Refresh clones the widget's material and shows a
 * Resources fallback image, then a coroutine downloads the URL and swaps in the result, or the
 * fallback on failure, and finally broadcasts "ImageDownloaded" to an optional listener.
 */
using System;
using System.Collections;
using UnityEngine;

public class WebImageDisplay : MonoBehaviour
{
	public string imageUrl = "http://graph.facebook.com/1/picture?width=136&height=136";
	public UITexture uiTexture;
	public string fallbackImage = "silhouette";
	private GameObject listener;
	
	private void Start()
	{
		// Skips the automatic download when the URL is empty; Refresh can still be called later.
		if (this.imageUrl != string.Empty)
		{
			this.Refresh();
		}
	}

	public void setListener(GameObject newListener) {
		this.listener = newListener;
	}
	
	public void Refresh()
	{
		// If the Texture wasn't assigned, try to find one.
		if (this.uiTexture == null)
		{
			// Falls back to a UITexture on the same object and gives up silently if there is none.
			this.uiTexture = this.GetComponent<UITexture>();

			if (this.uiTexture == null)
			{
				return;
			}
		}

		// Create a new material to keep only one copy of the texture.
		if (this.uiTexture.material == null)
		{
			Shader shader = this.uiTexture.shader;
			this.uiTexture.material = new Material(shader);
		}
		else
		{
			// Copying the material means changing its texture affects only this widget, not others
			// sharing the original.
			this.uiTexture.material = new Material(this.uiTexture.material);
		}
		
		// Default to silhouette.
		this.uiTexture.material.mainTexture = (Texture2D)Resources.Load(this.fallbackImage);

		// Download the image.
		this.StartCoroutine(LoadImage(imageUrl));
	}
	
	public IEnumerator LoadImage(string imageUrl)
	{
		var loader = new WWW(imageUrl);
		yield return loader;
		Texture2D tex;
		// Uses the fallback image when the request reports an error or isBogus returns true for
		// the downloaded texture.
		if (!String.IsNullOrEmpty(loader.error) || loader.texture.isBogus())
			tex = (Texture2D)Resources.Load(this.fallbackImage);
		else
			tex = loader.texture;
		this.uiTexture.material.mainTexture = tex;

		this.ImageDownloaded ();
	}

	private void ImageDownloaded() {
		if (this.listener != null) {
			// Sends to the listener and its children, and does not fail if none of them handles
			// the message.
			this.listener.BroadcastMessage("ImageDownloaded", SendMessageOptions.DontRequireReceiver);
		}	
	}
}
