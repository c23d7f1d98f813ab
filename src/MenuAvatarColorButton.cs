using UnityEngine;

/// <summary>
/// Colour button of the avatar editor: the index of the colour set it picks.
/// </summary>
public class MenuAvatarColorButton : MonoBehaviour
{
	public int colorSetIndex;
}
