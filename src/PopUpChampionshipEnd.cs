/*
 * Animates an end-of-championship summary. Init stores the won, lost and tied counts. Start
 * derives the total and the share won, and fills the labels. Update then runs a small state
 * machine that waits out a pause and grows the green circle to the share won over circleAnimTime
 * seconds. Init must be called before Start runs, because Start reads the counts.
 */
using UnityEngine;

public class PopUpChampionshipEnd : MonoBehaviour {
	
	public UISprite greenCircle;
	public UILabel wonLabel;
	public UILabel totalLabel;
	public UILabel lostLabel;
	
	public UILabel powerupBubble;
	
	
	public UITweener [] BubbleEnterAnims;	
	public UITweener [] BubbleLeaveAnims;
	
	private int won;
	private int lost;
	private int tied;
	
	private int total;
	
	
	private float waitingPause = 1.5f;
	private float circleAnimTime = 0.5f;
	private float countDownSeconds = 1f;
	
	private float elapsedTime;	
	
	private float endingCircleValue;
	
	private float sumUpValue;
	
	private int state;
	
	
	void Start()
	{
		this.total = this.lost + this.won + this.tied;
		// Share won: 6 won out of 10 played fills the circle to 0.6; none played leaves it empty.
		this.endingCircleValue = this.total > 0 ? (float)this.won/this.total : 0f;
		
		this.lostLabel.text = "" + this.lost;
		this.totalLabel.text = "" + this.total;
		this.wonLabel.text = "" + this.won;
	}
	
	// Update is called once per frame
	void Update () {
		switch (this.state)
		{
		case 0:
			this.waitingPause -= Time.deltaTime;
			
			if (this.waitingPause <= 0f)
			{
				this.state += 1;
			}
			break;
		case 1:
			// elapsedTime is progress from 0 to 1: with 0.5 s of animation time, a 0.1 s frame
			// adds 0.2.
			this.elapsedTime += (Time.deltaTime/this.circleAnimTime);
			
			if (this.elapsedTime >= 1f)
			{
				this.elapsedTime = 1f;
			}
			
			float circleValue = this.endingCircleValue * this.elapsedTime;
						
			
			if (circleValue >= this.endingCircleValue)			
			{
				circleValue = this.endingCircleValue;
				// BubbleAppeared increments state and the next line increments it again, so state
				// goes from 1 to 3. Cases 2 to 6 do no work in Update and advance only through the
				// public callbacks.
				this.BubbleAppeared();
				this.state+=1;
			}
			
			greenCircle.fillAmount = circleValue;
			break;
		
		case 2:
		
			
			break;
		case 3:	
			break;
		case 4:						
			break;
		case 5:			
			break;
		case 6:	
		default:
			break;		
		}		
	}
	
	public void BubbleAppeared()
	{
		this.state ++;
	}
	
	public void BubbleDisappeared()
	{
		this.state ++;
	}
	
	public void PopValueFinished()
	{
		this.state++;
	}
	
	public void Init(int won, int lost, int tied)
	{
		this.won = won;
		this.lost = lost;
		this.tied = tied;
	}
	
	public void Close()
	{		
		DestroyImmediate(this.gameObject);
	}
}
