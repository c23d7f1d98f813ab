using UnityEngine;

/// <summary>
/// Shows the user's power-up count on the UILabel on the same object, polling about once per second
/// instead of every frame.
/// </summary>
public class PowerupsCount : MonoBehaviour {

	/* refresh powerups count */

	private float nextUpdate;
	private float updateRate = 1.0f;
	/// <summary>
	/// Starting at -1 means the first poll always writes the label, assuming counts are never
	/// negative.
	/// </summary>
	private int lastCount = -1;

	public PowerupsCount() {

	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		nextUpdate -= Time.deltaTime;
		// nextUpdate starts at 0, so the first poll happens on the first frame.
		if(nextUpdate <= 0) {
			
			int powerupsCount = User.getPowerups();
			if(powerupsCount != lastCount) {
				UpdatePowerupsCount(powerupsCount);
				lastCount = powerupsCount;
			}
			nextUpdate = updateRate;
		}
	}

	private void UpdatePowerupsCount(int count) {
		gameObject.GetComponent<UILabel>().text = "" + count;
	}
}
