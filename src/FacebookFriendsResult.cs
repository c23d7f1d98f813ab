using System.Collections.Generic;

/// <summary>
/// The Graph's answer to a friends request.
/// </summary>
public class FacebookFriendsResult
{
	public List<FacebookFriend> data = new List<FacebookFriend>();
}
