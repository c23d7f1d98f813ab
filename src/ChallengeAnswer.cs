/// <summary>
/// One player's answer to one question.
/// </summary>
public class ChallengeAnswer
{
	public int QuestionID;
	public float ElapsedTime;
	public bool SplitJokerUsed;
	public bool TimeJokerUsed;
	public string givenAnswer;
	public int Score;
}
