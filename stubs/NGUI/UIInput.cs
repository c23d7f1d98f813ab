// Replaces NGUI's UIInput and the focus part of UICamera: the typed text is shown on the child
// "Label", whose first text is the placeholder shown while the text is empty; selecting an input
// gives it UICamera's focus.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	UILabel mLabel;
	string mDefaultText;
	string mText = "";

	void Awake()
	{
		Init();
	}

	void Init()
	{
		if (mLabel == null)
		{
			mLabel = transform.Find("Label").GetComponent<UILabel>();
			mDefaultText = mLabel.text;
		}
	}

	public string text
	{
		get { return mText; }
		set
		{
			Init();
			mText = value ?? "";
			mLabel.text = mText == "" ? mDefaultText : mText;
		}
	}

	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value)
			{
				UICamera.selectedObject = gameObject;
			}
			else if (selected)
			{
				UICamera.selectedObject = null;
			}
		}
	}
}

public class UICamera : MonoBehaviour
{
	public static GameObject selectedObject;

	public static bool inputHasFocus
	{
		get { return selectedObject != null && selectedObject.GetComponent<UIInput>() != null; }
	}
}
