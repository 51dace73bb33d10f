/*
 * Holds one part's display name, definition text, price, purchase flag, rim and disc material
 * indices and child transforms; getParts returns those transforms.
 */
using UnityEngine;

public class CarPart : MonoBehaviour {

    public string name;
    public string definition;
    public int price;

    public bool purchased;

    public Transform[] parts;

    public int rimMaterialIndex;
    public int discMaterialIndex = 1;

    void Start () {
		
	}

    public Transform[] getParts() {
        return parts;
    }

}
