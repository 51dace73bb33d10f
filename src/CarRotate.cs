/*
 * Turns this object about its local Y axis at 30 degrees per second.
 */
using UnityEngine;

public class CarRotate : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
        transform.Rotate(new Vector3(0, 1, 0), Time.deltaTime * 30f);
    }
}
