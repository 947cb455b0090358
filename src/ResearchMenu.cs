/*
 * Holds the arrow prefab and village used by research nodes; Cancel closes the menu.
 */
using UnityEngine;

public class ResearchMenu : MonoBehaviour
{
    public GameObject arrowPrefab;
    public VillageController village;

    private void Update()
    {
        if(Input.GetButtonDown("Cancel"))
        {
            gameObject.SetActive(false);
        }
    }
}
