/// <summary>
/// One friend in a FacebookFriendsResult.
/// </summary>
public class FacebookFriend
{
	public string name;
	public string id;
}
