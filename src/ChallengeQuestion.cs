using System.Collections.Generic;

/// <summary>
/// One question. For image and audio questions Title holds the media URL; Options[0] is the
/// correct answer.
/// </summary>
public class ChallengeQuestion
{
	public int Id;
	public int Level;
	public string MediaType;
	public string Title;
	public string Question;
	public string Help;
	public List<string> Options = new List<string>();
}
