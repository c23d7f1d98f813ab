using UnityEngine;

/// <summary>
/// One chat message: its time, its text and the sender's avatar icon.
/// </summary>
public class ChatEntry : MonoBehaviour
{
	public UILabel timeLabel;
	public UILabel messageLabel;
	public AvatarIcon icon;

	public void Init(string time, string message, int color, int mark)
	{
		timeLabel.text = time;
		messageLabel.text = message;
		AvatarColorSet colorSet = Utils.getAvatarColorSet(color);
		icon.primaryColor = colorSet.primaryColor;
		icon.secondaryColor = colorSet.secondaryColor;
		icon.markIndex = mark;
		icon.RefreshNow();
	}
}
