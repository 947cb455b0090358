/*
 * Runs one map tile in the scene. Start builds the tile's visual and collider from its Tile asset.
 * StartTurn finds the player's village that contains the tile, pays the tile's per-turn coins into
 * it and refreshes the resource sign. Buying a modification charges the village and flies coins
 * from the village's main tile. It swaps the tile asset after the coins land, rerunning Start for
 * the new visual. Focus shows the affordable, researched modifications through the global UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileHandler : Interacable
{
    #region Properties

    Tile _tileInfo;
    public Tile tileInfo
    {
        get { return _tileInfo; }
        set
        {
            _tileInfo = value;
        }
    }
    GameObject _InfoSign;
    public GameObject InfoSign
    {
        get { return _InfoSign; }
    }
    GameObject TileFrame;
    VillageController _village = null;
    public VillageController village
    {
        get { return _village; }
    }

    public bool villageOnTile = false;
    [HideInInspector]
    public Tile toBuild;
    [HideInInspector]
    public int biomId;
    [HideInInspector]
    public int tileId;
    #endregion

    void Start()
    {
        // The visual is the first child created, which _switch later removes as child index 0.
        GameObject instance = Instantiate(tileInfo.tilePrefab, transform);
        MeshCollider collider = instance.AddComponent<MeshCollider>();
        collider.sharedMesh = tileInfo.tilePrefab.GetComponent<MeshFilter>().sharedMesh;
        collider.convex = true;
        transform.tag = "Tile";
        GameManager.instance.OnResearch -= UpdateUI; // Start runs again on each switch
        GameManager.instance.OnResearch += UpdateUI;
    }

    private void OnDestroy()
    {
        GameManager.instance.OnStartTurn -= StartTurn;
        GameManager.instance.OnResearch -= UpdateUI;
    }

    #region MouseEvents
    #region InfoSign
    public void SpawnInfoSign()
    {
        // Guarded so that repeated calls keep a single sign.
        if (_InfoSign == null)
        {
            _InfoSign = Instantiate(GameManager.instance.InfoSign, transform);
            _InfoSign.GetComponentInChildren<SpriteRenderer>().sprite = tileInfo.recourceIcon;
            _InfoSign.transform.position += Vector3.up;
            _InfoSign.transform.eulerAngles = Vector3.zero;
        }
    }

    public void DespawnInfoSign()
    {
        Destroy(_InfoSign);
    }
    #endregion
    #region TileFrame
    public void SpawnTileFrame()
    {
        if (TileFrame == null)
        {
            TileFrame = Instantiate(GameManager.instance.TileFrame, transform);
        }
    }
    public void DespawnTileFrame()
    {
        Destroy(TileFrame);
    }
    #endregion
    #endregion
    #region Midify
    public void BuyTile()
    {
        // Charges the village before the animation starts, so the coin count updates at once.
        village.SubtractCost(toBuild.productionCost);
        int coins = toBuild.productionCost;
        float startDelay = 0.25f;
        SpawnCoins(village.mainTile, this, coins, startDelay);

        // The switch waits until the coins arrive: with cost 3 and a coin duration of 0.5, the
        // delay is 1.5 and the tile swaps 1.25 s after this call.
        float delay = GameManager.instance.CoinPrefab.GetComponent<CoinHandler>().duration * coins;
        ClientSend.SwitchTile(GameManager.instance.ToVector2Int(transform.position), toBuild);
        SwitchTile(toBuild, delay - startDelay);
    }

    public void BuyTile(Tile toBuild)
    {
        this.toBuild = toBuild;
        BuyTile();
    }


    IEnumerator _coins(Vector3 spawnPos, Vector3 targetPos, int count, float deltaTime, TileHandler FeedbackTarget)
    {
        for (int i = 0; i < count; i++)
        {
            // Each coin is parented to this tile, and the feedback tile bumps deltaTime after the
            // coin leaves; a count of 0 spawns nothing.
            CoinHandler coin = Instantiate(GameManager.instance.CoinPrefab, transform).GetComponent<CoinHandler>();
            coin.transform.position = spawnPos;
            coin.targetPos = targetPos;
            coin.StartMoving();
            yield return new WaitForSeconds(deltaTime);
            FeedbackTarget.GiveFocusFeedback();
        }
    }

    public void SpawnCoins(Vector3 spawnPos, Vector3 targetPos, int count, float deltaTime = 0.2f, TileHandler FeedbackTarget = null)
    {
        if (FeedbackTarget == null)
            FeedbackTarget = this;
        StartCoroutine(_coins(spawnPos, targetPos, count, deltaTime, FeedbackTarget));
    }

    public void SpawnCoins(TileHandler spawnTile, TileHandler targetTile, int count, float deltaTime = 0.2f)
    {
        StartCoroutine(_coins(spawnTile.transform.position, targetTile.transform.position, count, deltaTime, targetTile));
    }

    public void SwitchTile(Tile tile, float delay = 0)
    {
        // The same asset means there is nothing to rebuild.
        if (tile == tileInfo)
            return;
        // The sign, frame and resource options belong to the old tile type, so they are removed
        // before the delay.
        DespawnInfoSign();
        DespawnTileFrame();
        GameManager.instance.GlobalUI.HideRecourceUI();
        StartCoroutine(_switch(tile, delay));
    }
    IEnumerator _switch(Tile tile, float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        // Clears the old visual before Start instantiates the new one.
        Destroy(transform.GetChild(0).gameObject);
        tileInfo = tile;
        name = "(Tile) " + tile.name;
        Start();
        GiveFocusFeedback();
    }

    public void GiveFocusFeedback()
    {
        // Three tweens of 0.1 s each move the world Y to 0.02, then to -0.02, then back to 0 with
        // a bounce.
        float offset = 0.02f;
        LeanTween.moveY(gameObject, offset, 0.1f).setEaseOutQuint().
            setOnComplete(() =>
            LeanTween.moveY(gameObject, -offset, 0.1f).setEaseOutQuint().
            setOnComplete(() =>
            LeanTween.moveY(gameObject, 0, 0.1f).setEaseOutBounce()
            ));
    }
    #endregion
    public override void OnFocus()
    {
        base.OnFocus();
        GiveFocusFeedback();
        ShowMidificationOptions();
    }
    public override void StartTurn()
    {
        // Ownership is looked up each turn: the first village whose tile list holds this tile is
        // cached; if none matches, the earlier value stays.
        foreach(Interacable interacable in GameManager.instance.player.manager.Interactables)
        {
            if(interacable is VillageController)
            {
                VillageController village = (VillageController)interacable;
                if(village.Contains(this))
                {
                    _village = village;
                    break;
                }
            }
        }
        // A tile under its village, or outside any village, earns nothing.
        if (village == null || villageOnTile)
            return;
        // Coins fly from this tile to the village's main tile while the count is added.
        SpawnCoins(this, village.mainTile, tileInfo.productionCoinsPerTurn);
        village.AddCoins(tileInfo.productionCoinsPerTurn);
        UpdateUI();
    }
    void UpdateUI()
    {
        if (village == null || villageOnTile)
            return;
        // Only resource tiles get a sign and options; a sign appears when some modification is
        // affordable, but this method never removes one.
        if (tileInfo.IsRecource)
        {
            if (IsAffordable())
                SpawnInfoSign();
            if(inFocus)
                ShowMidificationOptions();
        }
    }

    public bool IsAffordable()
    {
        bool result = false;
        bool researched = false;
        // True exactly when some researched modification costs no more than the village's coins:
        // finding one breaks with researched set, otherwise result stays false. Reads village, so
        // a village is needed.
        for (int i = 0; i < tileInfo.modifications.Length; i++)
        {
            researched = GameManager.instance.player.IsResearched(Technology.ByName(tileInfo.modifications[i].requiredTechnology));
            if (!researched)
                continue;
            if (tileInfo.modifications[i].productionCost <= village.productionCoins)
            {
                result = true;
                break;
            }
        }
        if (researched)
            return result;
        return false;
    }

    void ShowMidificationOptions()
    {
        // Nothing shows for tiles outside a village.
        if (village != null)
            for (int i = 0; i < tileInfo.modifications.Length; i++)
            {
                if (tileInfo.modifications[i].productionCost <= village.productionCoins)
                    if(GameManager.instance.player.IsResearched(Technology.ByName(tileInfo.modifications[i].requiredTechnology)))
                        GameManager.instance.GlobalUI.ShowRecourceUI(this, i);
            }
    }

    public override void OnUnfocus()
    {
        base.OnUnfocus();
        DespawnTileFrame();
        GameManager.instance.GlobalUI.HideRecourceUI();
    }
}
