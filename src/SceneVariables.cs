/// <summary>
/// Flags kept across scenes.
/// </summary>
public class SceneVariables
{
	/// <summary>
	/// Set after a purchase so the challenge menu is built again.
	/// </summary>
	public static bool NeedChallengeMenuReload = false;
}
