using UnityEngine;

/// <summary>
/// Keeps this object's scale equal to its starting scale times the parent's current scale. Example:
/// a start scale of 2 with a parent scale of 0.5 gives 1.
/// </summary>
public class ScalableSprite : MonoBehaviour {

    Vector3 origScale = new Vector3(1.0f, 1.0f, 1.0f);
    Vector3 lastFatherScale = new Vector3(1.0f, 1.0f, 1.0f);

	// Use this for initialization
	void Start () {
        origScale = transform.localScale;
        // Starting from scale one makes the first Update apply a parent's starting scale. This
        // requires a parent; it is read unguarded in Update.
        lastFatherScale = new Vector3(1.0f, 1.0f, 1.0f);
	}
	
	// Update is called once per frame
	void Update () {

        // The scale is recomputed only when the parent's scale changes.
        if (lastFatherScale != transform.parent.localScale) 
        {
            Vector3 newScale = new Vector3(origScale.x * transform.parent.localScale.x, origScale.y * transform.parent.localScale.y, origScale.z * transform.parent.localScale.z);
            transform.localScale = newScale;
            lastFatherScale = transform.parent.localScale;
        }
	
	}
}
