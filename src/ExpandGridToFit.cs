using UnityEngine;

/// <summary>
/// Marks the grid of the new challenge menu.
/// </summary>
public class ExpandGridToFit : MonoBehaviour
{
}
