/*
 * Holds two points, P0 and P1; Start and Update are empty.
 */
using UnityEngine;

public class Line : MonoBehaviour {

    public Vector3 P0;
    public Vector3 P1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
