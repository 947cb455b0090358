using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

/*
 * You need to make a game permission menu:
 * 1. Find an UI element to show the menu (using a Image and Text)
 * 2. Use the prefab like the one in the building menu
 * 3. rename where nessesary
 * 4. set the label (link) in the MailHandler prefab of this element
 * 5. use AddListener(X) for the approve-button-> onClick, and replace X with the function which will be called after pressing
 * 6. use OnGranted(X) to add the listner for form the mailHandler using the model in local player (X)
 */
public class PermissionMenuHandler : MonoBehaviour
{
    [SerializeField]
    public TextMeshProUGUI label; // holds the text to display

    // this is the callback from the OnGranted() functions
    // its the function to call after the permission is given
    private UnityAction call;

    /// <summary>
    /// Changes the visible text content
    /// </summary>
    /// <param name="text"></param>
    public void SetContent(string text)
    {
        label.text = text; // simple link to the text field
    }

    /// <summary>
    /// open the menu visualy
    /// </summary>
    public void Open()
    {
        transform.GetChild(0).gameObject.SetActive(true); // the child is the window
    }


    /// <summary>
    /// link the function to call after the permission is given
    /// </summary>
    public void OnGranted(UnityAction call)
    {
        this.call = call;
    }

    /// <summary>
    /// called from the OK button in the window
    /// calls the link and closes the menu
    /// </summary>
    public void OnPermissionGiven()
    {
        transform.GetChild(0).gameObject.SetActive(false); // closing
        call.Invoke(); // call the stored caller
    }
}
