using UnityEngine;

/// <summary>
/// Warning or confirmation dialog. OK tells the listener onYes(token) and closes; Cancel only
/// closes.
/// </summary>
public class PopUpYesNo : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public GameObject okButton;
	public GameObject cancelButton;

	private GameObject listener;
	private string token;

	public void init(GameObject listener, string token, string iconSpriteName, string title, string description)
	{
		this.listener = listener;
		this.token = token;
		iconSprite.spriteName = iconSpriteName;
		titleLabel.text = title;
		descriptionLabel.text = description;
		NGUITools.SetActive(okButton, true);
		NGUITools.SetActive(cancelButton, true);
	}

	/// <summary>
	/// Same as init with the OK button alone.
	/// </summary>
	public void initSingleOption(GameObject listener, string token, string iconSpriteName, string title, string description)
	{
		init(listener, token, iconSpriteName, title, description);
		NGUITools.SetActive(cancelButton, false);
	}

	public void OnOk()
	{
		if (listener != null)
		{
			listener.SendMessage("onYes", token);
		}
		DestroyImmediate(gameObject);
	}

	public void OnCancel()
	{
		DestroyImmediate(gameObject);
	}
}
