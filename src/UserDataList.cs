using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scene component that holds a list of player summaries for other screens to fill and read.
/// </summary>
public class UserDataList : MonoBehaviour {
	
	public List<UserData> elements = new List<UserData>();
	
	public UserDataList() {
		
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
