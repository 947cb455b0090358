/*
 * Runs the in-game HUD: the turn counter text, the pause menu and a panel of buttons for buying
 * tile modifications. IsMenuActive gathers whether any other menu is open, and Update reads it so
 * Cancel does not toggle pause over those menus. ShowRecourceUI adds at most one button per
 * modification, and HideRecourceUI removes the buttons and resets that record. A clicked button
 * goes through PermissionToBuild to the local player's permission menu, whose confirm action calls
 * BuyTile on the tile handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GlobalUIHandler : MonoBehaviour
{
    // Private Fields
    [SerializeField] private TextMeshProUGUI turnInfo = null;

    // Public Fields
    public GameObject pauseMenu = null;

    // The structure or unit selected
    private Settler settlerSource;
    private TileHandler tileSource;

    // A Yes/No panel for player input
    private PermissionType permissionType;

    // The UI for buying tavailable recoures
    public GameObject RecourceUI = null;
    List<Tile> ButtonsInRecourceUI = new List<Tile>();
    /// <summary>
    /// Recomputed on each read. It checks the resource panel, then the local player's research
    /// menu, then every village of every player that GameManager returns.
    /// </summary>
    public bool IsMenuActive { get
        {
            //First check RecourceUI
            if (RecourceUI.activeSelf) return true;

            //Then Research Menu
            if (GameManager.instance.player.IsReasearchMenuActive()) return true;

            //Finally Chek all villages for opened UI
            List<VillageController> villages = GameManager.instance.GetAllInteractables<VillageController>();
            foreach (var item in villages)
            {
                if (item.General.parent.gameObject.activeSelf) return true;
            }

            return false;
        } }

    public GameObject TurnButton;
    void Update()
    {
        // Cancel toggles the pause menu only while no other menu reports open.
        if (Input.GetButtonDown("Cancel") && !IsMenuActive)
        {
            pauseMenu.SetActive(!pauseMenu.activeSelf);
        }

        // A right mouse click clears the local player's focus.
        if(Input.GetKeyDown(KeyCode.Mouse1))
            GameManager.instance.player.focus = null;
    }

    public void Continue()
    {
        pauseMenu.SetActive(!pauseMenu.activeSelf);

    }

    public void Settings()
    {

    }

    public void Exit()
    {
        Application.Quit();
    }

    public void PermissionToBuild(Tile tile, TileHandler tileHandler)
    {
        //Shows the panel with the correct title and event
        GameManager.instance.player.OpenPermissionMenu($"Build {tile.name} for {tile.productionCost} Production Coins?",
            () => tileHandler.BuyTile(tile));
    }

    public void ShowRecourceUI(TileHandler tileHandler, int modification)
    {
        Tile tile = tileHandler.tileInfo;
        // Checks if the list already contains the option to buy
        if (ButtonsInRecourceUI.Contains(tile.modifications[modification]))
        {
            // A repeated modification returns here before tileSource or toBuild are touched, so
            // both keep their values from the earlier call.
            return;
        }
        tileSource = tileHandler;
        tileHandler.toBuild = tile.modifications[modification];

        //add to priv list
        ButtonsInRecourceUI.Add(tile.modifications[modification]);

        GameObject button = Instantiate(GameManager.instance.ButtonPrefab, RecourceUI.transform.GetChild(0));
        // The lambda captures tile and modification, so each button requests its own modification.
        button.GetComponentInChildren<Button>().onClick.AddListener(() =>
            PermissionToBuild(tile.modifications[modification], tileHandler));
        button.transform.Find("Icon").GetComponent<Image>().sprite = tile.recourceIcon;

        RecourceUI.SetActive(true);
    }

    public void HideRecourceUI()
    {
        // Destroys every button under the panel's first child, the same parent that ShowRecourceUI
        // adds buttons to.
        foreach (Transform child in RecourceUI.transform.GetChild(0).transform)
        {
            Destroy(child.gameObject);
        }
        // Clearing the record lets ShowRecourceUI add the same modifications again later.
        ButtonsInRecourceUI.Clear();
        RecourceUI.SetActive(false);
    }

    public void SetTurnInfo(int current, int max)
    {
        // For example, current 3 and max 30 display "Turn 3 / 30".
        turnInfo.text = "Turn " + current + " / " + max;
    }
}
