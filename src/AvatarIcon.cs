/*
 * Colors an avatar icon: Start caches the base, detail and mark sprites, and Update applies
 * primaryColor, secondaryColor and the numbered mark once at start and again after each
 * RefreshNow.
 */
using UnityEngine;

public class AvatarIcon : MonoBehaviour
{
	UISprite baseLayer;
	UISprite detailLayer;
	UISprite markLayer;
	public Color primaryColor = Color.white;
	public Color secondaryColor = Color.white;
	public int markIndex = 1;
	private bool refreshNow = true;

	void Start () 
	{
		baseLayer = transform.Find ("3_base").GetComponent<UISprite>();
		detailLayer = transform.Find ("4_detail").GetComponent<UISprite>();
		markLayer = transform.Find ("5_mark").GetComponent<UISprite>();
	}
	
	void Update () 
	{
		if (refreshNow) {
			init ();
			// The flag is cleared only after init has run.
			refreshNow = false;
		}
	}

	void init()
	{
		baseLayer.color = primaryColor;
		detailLayer.color = secondaryColor;
		// markIndex 2 gives "avatar_icon_layer_4_2".
		markLayer.spriteName = "avatar_icon_layer_4_" + markIndex;
		markLayer.MakePixelPerfect ();
	}

	public void RefreshNow()
	{
		if (!refreshNow) {
			refreshNow = true;
		}
	}
}
