using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    float deltaTime = 0.0f;
    float nextFpsTime = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
    }


    // Update is called once per frame
    void Update()
    {
        // Smoothing runs every frame, but the label refreshes only once per 0.25 s of scaled game
        // time.
        if(nextFpsTime > Time.time)
        {
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
            return;
        }
        nextFpsTime = Time.time + 0.25f;


        // Each frame moves the average a tenth of the way toward the latest unscaled frame time.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;
        transform.GetComponent<Text>().text = string.Format("{0:0.} fps", fps);

    }
}
