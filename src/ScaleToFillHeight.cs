/*
 * Scales the object evenly in X and Y so content originalHeight tall fills the screen height not
 * taken by a band that scales with screen width.
 */
using UnityEngine;

public class ScaleToFillHeight : MonoBehaviour {

	public float originalHeight = 397;
	public float originalScreenWidth = 768;
	public float originalScreenHeight = 1024;

	private float occupiedHeightRatio = 1.0f;
	
	// Use this for initialization
	void Start () {
		// With the defaults the ratio is (1024 − 397) / 768 ≈ 0.816, so a 768×1024 screen gives a
		// scale of exactly 1.
		occupiedHeightRatio = (originalScreenHeight - originalHeight) / originalScreenWidth;
	}
	
	// Update is called once per frame
	void Update () {

		float screenHeight = Screen.height;
		float screenWidth = Screen.width;
		
		float occupiedHeight = screenWidth * occupiedHeightRatio;
		
		float newHeight = screenHeight - occupiedHeight;
		float scale = newHeight / originalHeight;
		
		Vector3 scaleVector = transform.localScale;
		if(scaleVector.x != scale) {
			scaleVector.x = scale;
			scaleVector.y = scale;
			transform.localScale = scaleVector;
		}
	}
}
