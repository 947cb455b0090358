/*
 * Runs one village: its owned tiles, its production coins and, for the local player, its info
 * labels and unit build menu. Setting size rebuilds the border and the square of owned tiles.
 * AddCoins and SubtractCost redraw the UI and call the research callback. UpdateUI rebuilds the
 * unit list and drops resource signs that the coins no longer cover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class VillageController : Interacable
{
    #region Fields
    public int initialSize = 1;

    #region UI
    [Space]
    [Header("UI")]

    public Transform General = null;
    public Transform BuildBtn = null;
    public Transform BuildMenu = null;
    public GameObject UnitMenuItemPrefab = null;
    Transform ScrollParent = null;
    TextMeshProUGUI citizensLabel = null;
    TextMeshProUGUI productionLabel = null;
    TextMeshProUGUI perTurnLabel = null;
    #endregion
    List<TileHandler> _tiles = new List<TileHandler>();
    TileHandler _mainTile;
    int _size;
    int _citizens = 1;
    int _productionCoins = 1;
    int _perTurnProduction = 1;
    #endregion
    #region Properties
    public TileHandler mainTile
    {
        get { return _mainTile; }
    }
    public List<TileHandler> tiles
    {
        get { return _tiles; }
    }
    public int size
    {
        get { return _size; }
        set
        {
            _size = value;
            OnSizeChange();
        }
    }
    public int citizens
    {
        get { return _citizens; }
    }
    public int productionCoins
    {
        get { return _productionCoins; }
    }
    public int perTurnProduction
    {
        get { return _perTurnProduction; }
    }
    #endregion


    private void Start()
    {
        // Children 0, 1 and 2 of General hold the citizens, coins and per-turn labels.
        if (player.isLocal)
        {
            citizensLabel = General.GetChild(0).GetComponent<TextMeshProUGUI>();
            productionLabel = General.GetChild(1).GetComponent<TextMeshProUGUI>();
            perTurnLabel = General.GetChild(2).GetComponent<TextMeshProUGUI>();
            ScrollParent = BuildMenu.GetChild(0).GetChild(0);
        }
        // Size goes first so the tile list exists before UpdateUI walks it; the main tile must be
        // set before the feedback ripple uses it.
        size = initialSize;
        _mainTile = GameManager.instance.map.GetTileHandler(GameManager.instance.ToVector2Int(transform.position));
        GiveFocusFeedback();
        UpdateUI();
    }

    public void GiveFocusFeedback()
    {
        StartCoroutine(_GiveFocusFeedback());
    }
    IEnumerator _GiveFocusFeedback()
    {
        // The main tile bumps first, then each owned tile 0.01 s apart, giving a ripple.
        _mainTile.GiveFocusFeedback();
        yield return new WaitForSeconds(0.01f);
        foreach(TileHandler tile in _tiles)
        {
            yield return new WaitForSeconds(0.01f);
            tile.GiveFocusFeedback();
        }
    }

    void OnSizeChange()
    {
        GameManager.instance.map.SpawnBorders(this);
        //update tiles
        _tiles.Clear();
        Vector2Int villagePos = GameManager.instance.ToVector2Int(transform.position);
        TileHandler[,] map = GameManager.instance.map.tiles;
        int maxX = map.GetUpperBound(0);
        int maxZ = map.GetUpperBound(1);

        // Scans the whole map each time the size changes.
        for (int x = map.GetLowerBound(0); x <= maxX; x++)
        {
            for (int z = map.GetLowerBound(1); z <= maxZ; z++)
            {

                TileHandler tile = map[x, z];
                Vector2Int pos = GameManager.instance.ToVector2Int(tile.transform.position);
                // Owned tiles form a square of side 2*size+1 around the village, main tile
                // included: size 1 at (5,5) covers x and y from 4 to 6, nine tiles.
                if (pos.x <= villagePos.x + size && pos.x >= villagePos.x - size && pos.y <= villagePos.y + size && pos.y >= villagePos.y - size)
                {
                    _tiles.Add(tile);
                }
            }
        }
    }
    //modify
    public void BuyUnit(LocalUnit unit)
    {
        Vector2Int pos = GameManager.instance.ToVector2Int(transform.position);
        ClientSend.SpawnUnit(GameManager.instance.unitPrefabs.IndexOf(unit), pos);
        // Affordability isn't checked here; only the menu item's interactable state gates it.
        SubtractCost(unit.stats.cost);
    }

    public override void StartTurn()
    {
        // Adds per-turn income and redraws, without the research callback that AddCoins makes.
        _productionCoins += _perTurnProduction;
        UpdateUI();
    }

    public void AddCoins(int count)
    {
        _productionCoins += count;
        OnProductionCoinsChange();
    }

    public void SubtractCost(int cost)
    {
        _productionCoins -= cost;
        OnProductionCoinsChange();
    }

    void OnProductionCoinsChange()
    {
        UpdateUI();
        GameManager.instance.ResearchCallback();
    }
    #region UI
    public bool Contains(TileHandler tile)
    {
        return tiles.Contains(tile);
    }
    void UpdateUI()
    {
        // The labels and scroll parent are cached only for the local player.
        if (!player.isLocal)
            return;

        citizensLabel.text = _citizens + " Citizen";
        // Plural only above one, so 0 and 1 stay singular and 2 adds 's'.
        if (_citizens > 1) citizensLabel.text += "s";
        productionLabel.text = _productionCoins + " Production Coin";
        if (_productionCoins > 1) productionLabel.text += "s";
        if (_perTurnProduction > 1) perTurnLabel.text = _perTurnProduction + " Coins per Turn";
        else perTurnLabel.text = _perTurnProduction + " Coin per Turn";
        //clean scroll
        foreach (Transform child in ScrollParent)
        {
            Destroy(child.gameObject);
        }
        //load scroll
        foreach (LocalUnit unit in GameManager.instance.unitPrefabs)
        {
            // The list is rebuilt from scratch on every refresh after the old entries are
            // destroyed; an entry is made interactable when its cost fits the coins.
            UnitMenuItemHandler item = Instantiate(UnitMenuItemPrefab, ScrollParent).GetComponent<UnitMenuItemHandler>();
            item.unit = unit;
            if (unit.stats.cost <= productionCoins)
                item.interactable = true;
        }
        //tile infos
        foreach(TileHandler tile in _tiles)
        {
            // Signs are only removed here; TileHandler.UpdateUI adds them.
            if (tile.InfoSign == null)
                continue;
            else if (!tile.IsAffordable())
                tile.DespawnInfoSign();
        }

    }

    public override void OnFocus()
    {
        base.OnFocus();
        // Other players' villages get ShowUI(false) instead of the build controls.
        if (player.isLocal)
        {
            BuildBtn.gameObject.SetActive(true);
            BuildMenu.gameObject.SetActive(false);
        }
        else
        {
            ShowUI(false);
        }
        GiveFocusFeedback();
    }
    #endregion
}
