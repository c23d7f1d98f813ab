using UnityEngine;

/// <summary>
/// Derives the button's hover and pressed colours from its default colour: a little lighter.
/// </summary>
public class ButtonColorAutomator : MonoBehaviour
{
	public float highlight = 0.12f;

	public void Refresh()
	{
		UIButtonColor button = GetComponent<UIButtonColor>();
		Color c = button.defaultColor;
		Color lighter = new Color(c.r + highlight, c.g + highlight, c.b + highlight, c.a);
		button.hover = lighter;
		button.pressed = lighter;
	}
}
