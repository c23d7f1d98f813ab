/*
 * Fills one row of a ranking list with position, avatar icon, name and score, and colors its
 * background. Init highlights the current user's row with a fixed color and white text. Other rows
 * get their background from their sibling order the first time Update finds a parent.
 */
using UnityEngine;

public class RankingEntry : MonoBehaviour {

	public UILabel Position;
	public AvatarIcon Icon;
	public UILabel Name;
	public UILabel Score;
    public UISprite Background;

    private bool colorized = false;

    private Color myselfBGColor = new Color(0, 0.85546875f, 0.91796875f, 1);
	
	public RankingEntry() {
		
	}

	public void Init(string id, int position, int colorSetIndex, int mark, string name, int score) {

        if (id == User.getID())
        {
            Background.color = myselfBGColor;
            Name.color = Color.white;
            Position.color = Color.white;
            Color c = Score.color;
            // Score text turns white while keeping its alpha.
            c.r = 1;
            c.g = 1;
            c.b = 1;
            Score.color = c;
            // Marking the row as colorized keeps colorizeMe from replacing the highlight color.
            colorized = true;
        }
		
		Position.text = "" + position;

		AvatarColorSet colorSet = Utils.getAvatarColorSet(colorSetIndex);

		Icon.primaryColor = colorSet.primaryColor;
		Icon.secondaryColor = colorSet.secondaryColor;
		Icon.markIndex = mark;
		Icon.RefreshNow();
		
		Name.text = name;
		
		Score.text = "" + score;
	}
	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {
        colorizeMe();
	}

    private void colorizeMe()
    {
        if (!colorized && gameObject.transform.parent != null) 
        {
            // The row's index among its parent's children picks a color from
            // Utils.GetColorForIndexPaired. Once found, the row is not recolored.
            for (int i = 0; i < transform.parent.GetChildCount();i++) 
            {
                if (transform.parent.GetChild(i) == this.transform)
                {
                    Background.color = Utils.GetColorForIndexPaired(i);
                    colorized = true;
                    break;
                }
            }
            
        }
    }
}
