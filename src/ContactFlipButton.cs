using UnityEngine;

/// <summary>
/// One contact of the friends list: name, avatar icon and level. Its FlipOnY tells the list
/// OnFlip; continuing tells it OnContinue with the continue button, which lies inside this object.
/// </summary>
public class ContactFlipButton : MonoBehaviour
{
	public FlipOnY flipOnY;
	public UILabel nameLabel;
	public AvatarIcon icon;
	public UILabel levelLabel;
	public GameObject continueButton;

	private UserData userData;
	private GameObject listener;

	public void Init(UserData userData, GameObject listener)
	{
		this.userData = userData;
		this.listener = listener;
		nameLabel.text = userData.Name;
		AvatarColorSet colorSet = Utils.getAvatarColorSet(userData.ColorSet);
		icon.primaryColor = colorSet.primaryColor;
		icon.secondaryColor = colorSet.secondaryColor;
		icon.markIndex = userData.Mark;
		icon.RefreshNow();
		levelLabel.text = Localization.instance.Get("MenuLevel" + userData.Level);
		flipOnY.listener = listener;
	}

	public UserData GetUserData()
	{
		return userData;
	}

	public void OnContinue()
	{
		listener.SendMessage("OnContinue", continueButton);
	}
}
