using UnityEngine;
using UnityEngine.SceneManagement;

public class TrackManager : MonoBehaviour
{
    public Transform loadingImage;

    // Start is called before the first frame update
    void Start()
    {
        loadingImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// The loading image is shown first so it stays up while the scene loads.
    /// </summary>
    public void loadLevel(string levelName)
    {
        loadingImage.gameObject.SetActive(true);
        SceneManager.LoadScene(levelName);
    }
}
