/*
 * Tints the listed sprites by this object's position among its parent's children, then gives that
 * color to a UIButtonColor and ButtonColorAutomator found on this object or on the first sprite's
 * parent.
 */
using UnityEngine;

public class AutoColorizeButton : MonoBehaviour 
{
	public UISprite[] sprites;
	/// <summary>
	/// Set once this transform is found under its parent; until then colorizeMe runs again from
	/// Awake, Start and every Update.
	/// </summary>
	bool colorized = false;

	void Awake () 
	{
		colorizeMe ();
	}
	void Start () 
	{
		colorizeMe ();
	}
	
	void Update () 
	{
		colorizeMe ();
	}

	void colorizeMe()
	{
		// If sprites is empty, color stays white, and that white is still written to defaultColor.
		Color color = Color.white;
		if(!colorized && transform.parent != null)
		{
			// Linear search for this object's sibling index, so the third child gets color index
			// 2.
			for(int i = 0; i < transform.parent.GetChildCount (); i++)
			{
				if(transform.parent.GetChild (i) == transform)
				{
					foreach (UISprite sprite in sprites)
					{
						color = Utils.GetColorForIndex (i);
						sprite.color = color;
					}
					colorized = true;
					break;
				}
			}

			UIButtonColor uibutton = this.gameObject.GetComponent<UIButtonColor> ();
			if (uibutton == null && sprites.Length > 0) {
				uibutton = sprites [0].transform.parent.gameObject.GetComponent<UIButtonColor> ();
			}

			if (uibutton != null) {
				uibutton.defaultColor = color;
			}

			// Refresh runs only after defaultColor has been set above.
			ButtonColorAutomator colorizeButton = this.gameObject.GetComponent<ButtonColorAutomator> ();
			if (colorizeButton == null && sprites.Length > 0) {
				colorizeButton = sprites [0].transform.parent.gameObject.GetComponent<ButtonColorAutomator> ();
			}

			if (colorizeButton != null) {
				colorizeButton.Refresh ();
			}
		}
	}
}
