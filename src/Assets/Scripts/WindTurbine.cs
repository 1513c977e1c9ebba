using UnityEngine;

public class WindTurbine : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// A random start time keeps turbines out of sync.
		animation["Take 001"].time = Random.Range(0.0f, 1.5f);
	}
	

}
