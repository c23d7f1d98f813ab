using UnityEngine;

/// <summary>
/// Texture helpers.
/// </summary>
public static class TextureExtensions
{
	/// <summary>
	/// A failed image download gives an 8x8 texture.
	/// </summary>
	public static bool isBogus(this Texture2D texture)
	{
		return texture.width == 8 && texture.height == 8;
	}
}
