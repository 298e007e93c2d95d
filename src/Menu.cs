using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Play()
    {
        Application.LoadLevel("map");
    }

    public void NewGame()
    {
        // Wipes all saved keys, so GameManager treats the next load as a new game.
        PlayerPrefs.DeleteAll();
		Application.LoadLevel("map");
    }

    public void Exit()
    {
        Application.Quit();
    }
}
