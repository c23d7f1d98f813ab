/*
 * Shows a layered avatar: Start finds the child sprites by name, and the first Update, or the
 * first Update after RefreshNow, applies primaryColor, the mark sprite and the shadow visibility.
 */
using UnityEngine;

public class Avatar : MonoBehaviour
{
	UISprite shadowBackLayer;
	UISprite shadowFloorLayer;
	UISprite baseLayer;
	UISprite detailLayer;
	UISprite markLayer;
	public Color primaryColor = Color.white;
	public int markIndex = 1;
	public bool hasShadow = true;
	/// <summary>
	/// Starts true so the first Update applies the inspector values after Start has cached the
	/// layers.
	/// </summary>
	private bool refreshNow = true;

	void Start () 
	{
		shadowBackLayer = transform.Find ("1_shadow_back").GetComponent<UISprite>();
		shadowFloorLayer = transform.Find ("2_shadow_floor").GetComponent<UISprite>();
		baseLayer = transform.Find ("4_base").GetComponent<UISprite>();
		markLayer = transform.Find ("5_mark").GetComponent<UISprite>();
	}
	
	void Update () 
	{
		if (refreshNow) {
			refreshNow = false;
			init ();
		}
	}

	void init()
	{
		baseLayer.color = primaryColor;
		// markIndex 3 gives "avatar_layer_4_3"; MakePixelPerfect then sizes the sprite to match.
		markLayer.spriteName = "avatar_layer_4_" + markIndex;
		markLayer.MakePixelPerfect ();
		NGUITools.SetActive (shadowFloorLayer.gameObject, hasShadow);
		NGUITools.SetActive (shadowBackLayer.gameObject, hasShadow);
	}

	/// <summary>
	/// Call this after changing the public fields; the change shows on the next Update.
	/// </summary>
	public void RefreshNow()
	{
		if (!refreshNow) {
			refreshNow = true;
		}
	}
}
