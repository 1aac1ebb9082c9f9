using UnityEngine;


/// <summary>
/// Only holds references to a progress bar and its label.
/// </summary>
public class UpgradeWin : MonoBehaviour {


	public UIProgressBar upgradeProgressBar;
	public UILabel upgradeProgressLabel;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
