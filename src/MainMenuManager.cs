/*
 * Main menu controller that switches between the main panel and the join-server panel and loads
 * the next scene. Awake keeps the first instance as the singleton. NewGame loads a scene by name,
 * while JoinServer loads one by build index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    // Singleton
    public static MainMenuManager instance;

    //UI
    public GameObject MainMenu;
    public GameObject JoinServerMenu;
    public InputField ipAdress;
    public InputField username;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Debug.Log("Instance already exists, destroying object!");
            // Destroy(this) removes only this component, and its GameObject stays in the scene.
            Destroy(this);
        }
    }

    public void NewGame()
    {
        SceneManager.LoadScene("GameScene");

    }

    public void OpenJoinServerMenu()
    {
        MainMenu.SetActive(false);
        JoinServerMenu.SetActive(true);
    }

    public void OpenMainMenu()
    {
        MainMenu.SetActive(true);
        JoinServerMenu.SetActive(false);
    }

    public void JoinServer()
    {
        SceneManager.LoadScene(2);
        
    }

    // Update is called once per frame
    void Update()
    {
        // Cancel always returns to the main panel, even from the join-server panel.
        if (Input.GetButtonDown("Cancel"))
        {
            OpenMainMenu();
        }
    }

    public void Exit()
    {
        Application.Quit();
    }
}
