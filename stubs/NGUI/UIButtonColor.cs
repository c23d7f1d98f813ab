// Replaces NGUI's UIButtonColor (the colours a button's target widget takes; there is no pointer
// here to hover or press it) and UIAnchor (which keeps a panel at a screen side; there is no screen,
// so it is only switched on and off).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = Color.white;
	public Color pressed = Color.white;
	Color mColor;
	bool mInit;

	// The colour out of hover and press; at first the target widget's colour.
	public Color defaultColor
	{
		get
		{
			Init();
			return mColor;
		}
		set
		{
			Init();
			mColor = value;
		}
	}

	void Awake()
	{
		Init();
	}

	void Init()
	{
		if (!mInit)
		{
			mInit = true;
			if (tweenTarget == null)
			{
				tweenTarget = gameObject;
			}
			UIWidget widget = tweenTarget.GetComponent<UIWidget>();
			mColor = widget != null ? widget.color : Color.white;
		}
	}
}

public class UIAnchor : MonoBehaviour
{
}
