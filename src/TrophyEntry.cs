using UnityEngine;

/// <summary>
/// One trophy of the list; the check mark shows only when the trophy is won.
/// </summary>
public class TrophyEntry : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel descriptionLabel;
	public GameObject checkMark;

	public void Init(string name, string description, bool isChecked)
	{
		nameLabel.text = name;
		descriptionLabel.text = description;
		NGUITools.SetActive(checkMark, isChecked);
	}
}
