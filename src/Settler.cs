/*
 * Lets a settler unit found a village. OnMovesChange shows the settle button only while moves
 * remain and no village is too close to the target tile. OnAction handles that button and asks
 * first on resource tiles. Settle spawns the biome's village at the settler's tile and removes the
 * settler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Settler : LocalUnit
{
    public GameObject SettleBtn;

    public readonly int minDistanceToVillage = 3;

    public override void OnMovesChange()
    {
        if (SettleBtn == null)
            return;
        if (MovesLeft())
        {
            SettleBtn.SetActive(true);
            List<VillageController> villages = GameManager.instance.GetAllInteractables<VillageController>();
            foreach (VillageController village in villages)
            {
                // Straight-line grid distance: a village at (2,2) and a target at (4,3) are about
                // 2.24 apart, below 3, so the button hides.
                if (Vector2Int.Distance(GameManager.instance.ToVector2Int(targetPos), GameManager.instance.ToVector2Int(village.transform.position)) < minDistanceToVillage)
                {
                    SettleBtn.SetActive(false);
                    break;
                }
            }
        }
        else
            SettleBtn.SetActive(false);
    }

    public void Settle()
    {
        Vector2Int pos = GameManager.instance.ToVector2Int(transform.position);
        Biom biom = GameManager.instance.map.getBiom(pos);
        // Each biome names the village asset to use; without one, nothing spawns and only a
        // warning is logged.
        Village village = biom.village;
        if (village != null)
        {
            ClientSend.SpawnVillage(GameManager.instance.ToVector2Int(transform.position));
            // The new village becomes the player's focus before the settler is removed.
            GameManager.instance.player.focus = GameManager.instance.map.SpawnVillage(player, village, pos);
            Despawn();
        }
        else 
        {
            Debug.LogWarning("Village for the biom: " + biom.name + " not assigned");
        }
    }
    public override void OnAction(Button button)
    {
        if (MovesLeft())
        {
            if (button.gameObject.name.Equals("Settle"))
            {
                Tile pTile = GameManager.instance.map.GetTileHandler(GameManager.instance.ToVector2Int(transform.position)).tileInfo;
                if (pTile.IsRecource)
                {
                    player.controller.OpenPermissionMenu("This action will remove " + pTile.name + " from this tile", delegate { Settle(); });
                }
                else
                {
                    Settle();
                }
            }
        }
    }
}
