using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public float yCorrection = -0.7f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Removes the obstacle once it is over 300 units from the selected car, in any direction.
        if ((transform.position - CarHolderManager.ins.getSelectedCar().position).magnitude > 300.0f)
        {
            Destroy(gameObject);
        }
    }
}
