// Replaces NGUI's widgets: UIWidget (colour, alpha) and its UISprite, UILabel and UITexture. There is
// no renderer here, so a widget only keeps what the game gives it.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	// Sizing a widget to its image needs the atlas and renderer, which there are not.
	public void MakePixelPerfect()
	{
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UITexture : UIWidget
{
	public Material material;
	public Shader shader;
}
