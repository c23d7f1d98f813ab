using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The challenge being played, kept across scenes as the object named "challengeData".
/// </summary>
public class ChallengeData : MonoBehaviour
{
	public UserData Player1;
	public List<ChallengeAnswer> Player1Answers = new List<ChallengeAnswer>();
	public List<ChallengeAnswer> Player2Answers = new List<ChallengeAnswer>();
	public List<ChallengeQuestion> Questions = new List<ChallengeQuestion>();
	/// <summary>
	/// One below the first index: the scenes add one before each use.
	/// </summary>
	public int currentQuestion = -1;
	public bool isAcademic = false;
}
