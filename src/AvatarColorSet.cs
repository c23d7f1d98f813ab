/*
 * Holds a primary and a secondary Color, both set by the constructor.
 */
using UnityEngine;

public class AvatarColorSet  {

	public Color primaryColor;
	public Color secondaryColor;

	public AvatarColorSet(Color primary, Color secondary)
	{
		primaryColor = primary;
		secondaryColor = secondary;
	}
}
