using UnityEngine;
using System.Collections;

/// <summary>
/// One academic challenge on the home list, showing the name the server gave it.
/// </summary>
public class TournamentClassFlipButton : MonoBehaviour
{
	public FlipOnY flipOnY;
	public UILabel title;

	public void Init(IDictionary challenge, GameObject listener)
	{
		title.text = (string)challenge["name"];
		flipOnY.listener = listener;
	}
}
