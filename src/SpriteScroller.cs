/*
 * Shows a sprite after a random delay, slides it left while it fades out, then hides it and waits
 * again. Start parks it hidden at local x 0.4 with a 1 to 30 s delay. Each Update calls doScroll,
 * which moves and fades the sprite once the delay has passed; with randomLoop set, it resets once
 * x passes -0.3 and waits another 30 to 60 s.
 */
using UnityEngine;

public class SpriteScroller : MonoBehaviour
{
    public float scrollSpeed = 25.0f;
    public int scrollDirection;
    public bool randomLoop = true;

    Vector2 startPosition;

    float scrollTime;

    void Start()
    {
        setStartPosition();
    }

    void setStartPosition()
    {
        startPosition = transform.localPosition;
        startPosition.x = 0.4f;
        transform.localPosition = startPosition;
        scrollTime = Time.time + Random.Range(1.0f, 30.0f);
        transform.GetComponent<SpriteRenderer>().enabled = false;
    }

    void resetScroll()
    {
        startPosition = transform.localPosition;
        startPosition.x = 0.4f;
        transform.localPosition = startPosition;
        transform.GetComponent<SpriteRenderer>().enabled = false;
        scrollTime = Time.time + Random.Range(30.0f, 60.0f);
        transform.GetComponent<SpriteRenderer>().enabled = false;

        // Restores full opacity for the next pass.
        Color color = transform.GetComponent<SpriteRenderer>().color;
        color.a = 1.0f;
        transform.GetComponent<SpriteRenderer>().color = color;
    }

    void doScroll()
    {
        if (scrollTime > Time.time)
        {
            return;
        }

        transform.GetComponent<SpriteRenderer>().enabled = true;
        Vector2 position = transform.localPosition;
        position.x -= 0.1f;
        // Lerps toward a point 0.1 to the left, using t = deltaTime × scrollSpeed; at 60 fps with
        // speed 25, t ≈ 0.42, so it moves about 0.042 per frame.
        transform.localPosition = Vector2.Lerp(transform.localPosition, position, Time.deltaTime * scrollSpeed);

        Color color = transform.GetComponent<SpriteRenderer>().color;
        // Alpha drops 2.2 per second, so the sprite is fully transparent about 0.45 s after it
        // appears.
        color.a -= 2.2f * Time.deltaTime;
        transform.GetComponent<SpriteRenderer>().color = color;

        // Without randomLoop, the sprite keeps drifting left after it has faded.
        if (randomLoop && transform.localPosition.x < -0.3f)
        {
            resetScroll();
        }
    }

    // Update is called once per frame
    void Update()
    {
        doScroll();
    }
}
