using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapController : MonoBehaviour
{
    [HideInInspector]
    public TileHandler[,] tiles; // all the tile gameobjects (in seaved maps)

    public Canvas worldCanvas; // the canvas all elements have as parent

    public Transform tilesParent; // the tileParent in the hierarchy (scene)

    public Vector2Int size; // the size of the whole map

    public Biom[] Bioms; // list of all Bioms possible on the map

    private int totalTiles;

    // the tilegameobject for a highlight
    [SerializeField]
    [Space]
    [Header("UI")]
    private GameObject Highlight = null;
    [SerializeField]
    private Color positiv = new Color(0, 0, 1, 1); // empty tile
    [SerializeField]
    private Color neutral = new Color(235f / 255f, 164f / 255f, 52f / 255f, 1); // too close to other village
    [SerializeField]
    private Color negativ = new Color(1, 0, 0, 1); // unit at tile

    // the sprite-gameobject for the border of the village
    [SerializeField]
    [Space]
    private GameObject borderPrefab = null;

    // a list of all spawned elements of the map
    private List<GameObject> Highlights = new List<GameObject>();

    private int currentTiles = 0;

    /// <summary>
    /// setup for the server(!) side of the map,
    /// checks if there is enough space on the map for all tiles (bioms)
    /// moves the canvas to fit the map and fills all tiles and modifications in the biom->tiles list
    /// </summary>
    private void Awake()
    {
        if (!EnoughSize())
            throw new Exception("The size of the map is to small to fit the amount of bioms!");

        if (tilesParent == null)
            tilesParent = transform;

        RectTransform rect = worldCanvas.GetComponent<RectTransform>();
        rect.sizeDelta = size;

        for (int index = 0; index < Bioms.Length; index++)
        {
            Bioms[index].tiles.Clear();
            Bioms[index].tiles.AddRange(Bioms[index].mapGenerationTiles);
            if (Bioms[index].borderTile != null)
                Bioms[index].tiles.Add(Bioms[index].borderTile);
            for (int t = 0; t < Bioms[index].tiles.Count; t++)
            {
                Bioms[index].tiles.AddRange(Bioms[index].tiles[t].modifications);
            }

            Bioms[index].id = index;

            for (int t = 0; t < Bioms[index].tiles.Count; t++)
            {
                Bioms[index].tiles[t].id = t;
                Bioms[index].tiles[t].biom = Bioms[index];
            }
        }
    }

    /// <summary>
    /// builds the tiles from a save
    /// </summary>
    /// <param name="_tiles">tiles for bioms and id (x,y,0=>biom id, 1=>tile id)</param>
    public void Build(int[,,] _tiles)
    {
        int x = _tiles.GetLength(0);
        int y = _tiles.GetLength(1);

        Clear();

        // and create new tiles from map data
        tiles = new TileHandler[size.x, size.y];

        for (int i = 0; i < x; i++)
        {
            for (int t = 0; t < y; t++)
            {
                Vector2Int curIndex = new Vector2Int(i, t);

                int curBiomIndex = _tiles[i, t, 0];
                int curTileIndex = _tiles[i, t, 1];

                tiles[i, t] = SpawnTile(Bioms[curBiomIndex].tiles[curTileIndex], curIndex);
            }
        }
    }

    /// <summary>
    /// use this for the base tile generation of a random new map
    /// </summary>
    public Tile[,] GenerateMap()
    {
        // create the tile array
        Tile[,] mapTiles = new Tile[size.x, size.y];
        // and a clone to work on, so there are two to compare against
        Tile[,] clonedTiles = mapTiles.Clone() as Tile[,];

        // new generation, reset the tiles counter
        currentTiles = 0;
        totalTiles = size.x * size.y;

        // we now have to add as many starting tile spots as many bioms are defined
        for (int bi = 0; bi < Bioms.Length; bi++)
        {
            // per biom several times
            for (int ci = 0; ci < Bioms[bi].count; ci++)
            {
                Vector2Int pos = new Vector2Int(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y));

                // while the position is not empty, retry
                while (clonedTiles[pos.x, pos.y] != null)
                    pos = new Vector2Int(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y)); 

                // build a tile at the position in the changed array
                // use the corresponsing tiles from the cloned one to keep access to the unchanged data
                clonedTiles = BuildTile(clonedTiles, pos.x, pos.y, Bioms[bi].tiles[0]);
            }
        }

        // after the placment of the startup tiles, we want to clon the data again to only work on the original one later
        mapTiles = clonedTiles.Clone() as Tile[,];

        // loop until all spots of the map are filled with tiles
        while (currentTiles < totalTiles)
        {
            // for every x in the map
            for (int x = 0; x < size.x; x++)
            {
                // and every y belonging to this x aka. every pos
                for (int y = 0; y < size.y; y++)
                {
                    // we only handle filled tiles
                    if (mapTiles[x, y] != null)
                    {
                        Biom curBiom = mapTiles[x, y].biom;

                        // sum up the propabilities of all tiles in this biom
                        int maxProb = 0;
                        for (int t = 0; t < curBiom.tiles.Count; t++)
                        {
                            maxProb += curBiom.tiles[t].prop;
                        }
                        // the random point the next tile shall be selected by
                        int rand = UnityEngine.Random.Range(0, maxProb);
                        // the final selected part
                        int finalCell = 0;
                        // per property value the biom tiles have,
                        for (int t = 0; t < curBiom.tiles.Count; t++)
                        {
                            // we count up to the random point
                            if (rand < curBiom.tiles[t].prop)
                            {
                                //the propability point lies in this tile space, so we chose it
                                finalCell = t;
                                break;
                            }

                            // if not, its propability is subtracted from the random point, 
                            // so if this tile has the propability 1, it includes the number point 0
                            // an all others behind need to be shiftet by so, so its statement is right
                            rand -= curBiom.tiles[t].prop;
                        }

                        // get the tile by the random number
                        Tile finalTile = curBiom.tiles[finalCell];

                        //build the tiles next to this one
                        // in +x
                        if (x < size.x - 1)
                        {
                            if (clonedTiles[x + 1, y] == null)
                            {
                                clonedTiles = BuildTile(clonedTiles, x + 1, y, finalTile);
                            }
                        }

                        // in -x
                        if (x > 0)
                        {
                            if (clonedTiles[x - 1, y] == null)
                            {
                                clonedTiles = BuildTile(clonedTiles, x - 1, y, finalTile);
                            }
                        }

                        // in +y
                        if (y < size.y - 1)
                        {
                            if (clonedTiles[x, y + 1] == null)
                            {
                                clonedTiles = BuildTile(clonedTiles, x, y + 1, finalTile);
                            }
                        }

                        // in -y
                        if (y > 0)
                        {
                            if (clonedTiles[x, y - 1] == null)
                            {
                                clonedTiles = BuildTile(clonedTiles, x, y - 1, finalTile);
                            }
                        }
                    }
                }
            }

            // update the copy to compare against
            mapTiles = clonedTiles.Clone() as Tile[,];
        }

        //
        // advanced structure generation e.g. mountains, forrest
        //
        for (int bi = 0; bi < Bioms.Length; bi++)
        {
            foreach (Tile bt in Bioms[bi].tiles)
            {
                // only if it is an advanced structure
                if (!bt.advanced)
                    continue;

                // this agorithm places the structures randomly inside the pre-set ranges
                // in the Tile-Scriptable you have:
                //  -   CountPerHundred (the count of structures per 100 tiles)
                //  -   Distance (the minimum distance between two structures)

                List<Vector2Int> structures = new List<Vector2Int>();

                int count = (int)(bt.countPerHoundred / 100f * size.x * size.y);
                for (int i = 0; i < count; i++)
                {
                    Vector2Int pos; // search for a postion keeping the distance
                    int tries = 0;
                    do
                        pos = new Vector2Int(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y));
                    while (!KeepsDistance(pos, structures, bt.distance) && ++tries < size.x * size.y * 10);

                    // none found: the structures placed so far leave no room for another
                    if (!KeepsDistance(pos, structures, bt.distance))
                        break;

                    // plase the structure into the structures list
                    // but only if the tile at the position belongs to this biom
                    if (mapTiles[pos.x, pos.y].biom.id == bi)
                        structures.Add(pos);
                }

                // replace the structures in the map array
                foreach (Vector2Int pos in structures)
                {
                    mapTiles = BuildTile(mapTiles, pos.x, pos.y, bt);
                }
            }
        }

        //
        // last border generation
        //
        foreach(Biom curBiom in Bioms)
        {
            // we only can generate a border if there is one selected
            if (curBiom.borderTile == null)
                continue;

            // make an new list for the border postions
            List<Vector2Int> borders = new List<Vector2Int>();

            // loop through all mapTiles
            for(int x = 0; x < size.x; x++)
            {
                for(int y = 0; y < size.y; y++)
                {
                    // if this tile biom -> tile -> id beloings to the border biom
                    if(curBiom.id == mapTiles[x, y].biom.id)
                    {
                        // then check all surrounded positions if they are from an other biom
                        // if there is an other one, then its a border
                        bool found = false;
                        for(int cx = -1; cx <= 1 && !found; cx++)
                        {
                            for(int cy = -1; cy <= 1; cy++)
                            {
                                // ignore the center tile
                                if(cx == 0 && cy == 0)
                                    continue;

                                Vector2Int pos = new Vector2Int(x + cx, y + cy);

                                // ignore if the position is ouside the board
                                if(pos.x >= 0 && pos.x <= size.x - 1 && pos.y >= 0 && pos.y <= size.y - 1)
                                {
                                    if(curBiom.id != mapTiles[pos.x, pos.y].biom.id)
                                    {
                                        // if there is one tile beloning to a diffrent biom we have the border
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // this position is then an border positon
                        if (found)
                            borders.Add(new Vector2Int(x, y));
                    }
                }
            }

            // replace the border positions with border blocks
            foreach(Vector2Int pos in borders)
            {
                mapTiles = BuildTile(mapTiles, pos.x, pos.y, curBiom.borderTile);
            }
        }
            

        // and finaly return the map
        return mapTiles;
    }

    /// <summary>
    /// builds the tile on the map with some addtional settings for the map generation
    /// </summary>
    /// <param name="tiles">the tile array to work on (use Clone() of this!)</param>
    /// <param name="x">the x position of the element</param>
    /// <param name="y">the y position of the element</param>
    /// <param name="tile">the tile to build</param>
    /// <returns>the Tile[,] array with all tiles</returns>
    private Tile[,] BuildTile(Tile[,] tiles, int x, int y, Tile tile)
    {
        tiles[x, y] = tile;
        currentTiles++;
        return tiles;
    }

    /// <summary>
    /// checks if a pos is in distance of one of the others
    /// </summary>
    /// <param name="pos">the pos itself</param>
    /// <param name="others">the list of all other positions</param>
    /// <param name="distance"></param>
    /// <returns>true if distance of all is kept</returns>
    private bool KeepsDistance(Vector2Int pos, List<Vector2Int> others, int distance)
    {
        foreach (Vector2Int otherPos in others)
        {
            if (Vector2Int.Distance(pos, otherPos) < distance)
                return false;
        }

        return true;
    }


    /// <summary>
    /// gets the difference in 2D of the two TileHandler poss
    /// </summary>
    /// <param name="tileA"></param>
    /// <param name="tileB"></param>
    /// <returns></returns>
    public float Distance(TileHandler tileA, TileHandler tileB)
    {
        Vector2Int posA = GameManager.instance.ToVector2Int(tileA.transform.position);
        Vector2Int posB = GameManager.instance.ToVector2Int(tileB.transform.position);
        return Vector2Int.Distance(posA, posB);
    }

    /// <summary>
    /// returns the given tile-position to its biom base tile (mapGenerationTiles[0])
    /// </summary>
    public void ReplaceToBase(Vector2Int pos)
    {
        Biom biom = getBiom(pos);

        Destroy(tiles[pos.x, pos.y].gameObject);
        tiles[pos.x, pos.y] = SpawnTile(biom.tiles[0], pos);
    }

    /// <summary>
    /// query if the tile at this pos is standable
    /// </summary>
    public bool TileStandable(Vector2Int pos)
    {
        return GetTileHandler(pos).tileInfo.standable;
    }

    /// <summary>
    /// gets the tile handler by the position on the map
    /// </summary>
    public TileHandler GetTileHandler(Vector2Int pos)
    {
        return tiles[pos.x, pos.y];
    }


    /// <summary>
    /// get the biom of a postion on the map
    /// </summary>
    /// <param name="pos">the position of a tile on the map</param>
    /// <returns></returns>
    public Biom getBiom(Vector2Int pos)
    {
        return tiles[pos.x, pos.y].tileInfo.biom;
    }

    /// <summary>
    /// get the biom of a given tilehandler
    /// </summary>
    /// <param name="tile"></param>
    /// <returns></returns>
    public Biom getBiom(TileHandler tile)
    {
        return tile.tileInfo.biom;
    }

    /// <summary>
    /// creates new Highlights for the given units possible paths
    /// </summary>
    /// <param name="unit">the unit to highlight the paths from</param>
    public void SpawnHighlights(LocalUnit unit)
    {
        List<Vector2Int> movePos = unit.GetMoveablePos();

        List<VillageController> villages = GameManager.instance.GetAllInteractables<VillageController>();

        foreach (Vector2Int tile in movePos)
        {
            // ignoring tiles outside the map
            if (tile.x >= 0 && tile.x < size.x && tile.y >= 0 && tile.y < size.y)
            {
                // also only spawn one highlight per tile
                bool found = HighlightAtPos(tile);
                if (!found)
                {
                    // now check if there is an free tile or an enemy
                    Interacable other = GameManager.instance.GetInteractable(tile);

                    Color col;

                    if (other == null)
                    {
                        col = positiv;

                        // if this unit is a settler, check if the space is alowed to settle on
                        if (unit is Settler)
                        {
                            Settler settler = (Settler)unit;
                            foreach (VillageController village in villages)
                            {
                                if (Vector2Int.Distance(tile, GameManager.instance.ToVector2Int(village.transform.position)) < settler.minDistanceToVillage)
                                {
                                    col = neutral;
                                    break;
                                }
                            }
                        }
                    }
                    else if (other.player != GameManager.instance.player.manager)
                        col = negativ;
                    else
                        //if other is a unit of own player, ignore this tile
                        // there will never be a tile with something in the backgroudn
                        continue;

                    GameObject light = Instantiate(Highlight, worldCanvas.transform);

                    // set positon
                    light.GetComponent<RectTransform>().anchoredPosition = new Vector2(tile.x + 0.5f, tile.y + 0.5f);

                    // set color
                    light.GetComponent<Image>().color = col;

                    Highlights.Add(light);
                }
            }
        }
    }

    /// <summary>
    /// deletes all spawned highlights
    /// </summary>
    public void DeleteHighlights()
    {
        foreach (GameObject highlight in Highlights)
        {
            Destroy(highlight);
        }

        Highlights.Clear();
    }

    /// <summary>
    /// checks if there is already a highlight at the given position
    /// </summary>
    private bool HighlightAtPos(Vector2Int pos)
    {
        for (int i = 0; i < Highlights.Count; i++)
        {
            Vector3 tpos = Highlights[i].transform.position;
            
            if(new Vector2Int((int)tpos.x, (int)tpos.z) == pos)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// spawns borders for the biom of the given village
    /// </summary>
    /// <param name="village">the village to spawn the border for</param>
    public void SpawnBorders(VillageController village)
    {
        for (float x = -village.size; x <= village.size; x += 1)
        {
            for (float y = -village.size; y <= village.size; y += 1)
            {
                // the new position to spawn it
                Vector3 pos = new Vector3(village.transform.position.x + x, village.transform.position.z + y);

                Vector3 npos = new Vector3(pos.x, 0, pos.y) - village.transform.position;

                // not even one long corner, just skip
                if (Mathf.Pow(npos.x, 2) != Mathf.Pow(village.size, 2) && Mathf.Pow(npos.z, 2) != Mathf.Pow(village.size, 2))
                    continue;

                // crossing corners in both dimencions
                if(Mathf.Pow(npos.x, 2) == Mathf.Pow(village.size, 2) && Mathf.Pow(npos.z, 2) == Mathf.Pow(village.size, 2))
                {
                    // we have four modes for rotation
                    Vector3[] rotations = { new Vector3(), new Vector3() };
                    // and four modes for placement
                    Vector3[] shifts = { new Vector3(), new Vector3() };

                    // switch to select depending on the corner
                    if(npos.x == village.size && npos.z == village.size)
                    {
                        // okay (north-east)
                        rotations[0] = new Vector3(0, 0, 0);
                        rotations[1] = new Vector3(0, 90, 0);
                        shifts[0] = new Vector3(0, 0.5f, 0);
                        shifts[1] = new Vector3(0.5f, 0, 0);
                    } else if (npos.x == -village.size && npos.z == -village.size)
                    {
                        // also okay (south-west)
                        rotations[0] = new Vector3(0, 90, 0);
                        rotations[1] = new Vector3(0, 0, 0);
                        shifts[0] = new Vector3(-0.5f, 0, 0);
                        shifts[1] = new Vector3(0, -0.5f, 0);
                    }
                    else if (npos.x == village.size && npos.z == -village.size)
                    {
                        // okay (south-east)
                        rotations[0] = new Vector3(0, 90, 0);
                        rotations[1] = new Vector3(0, 0, 0);
                        shifts[0] = new Vector3(0.5f, 0, 0);
                        shifts[1] = new Vector3(0, -0.5f, 0);
                    }
                    else if (npos.x == -village.size && npos.z == village.size)
                    {
                        // finaly okay (north-west)
                        rotations[0] = new Vector3(0, 0, 0);
                        rotations[1] = new Vector3(0, 90, 0);
                        shifts[0] = new Vector3(0, 0.5f, 0);
                        shifts[1] = new Vector3(-0.5f, 0, 0);
                    }

                    // place it
                    for (int t = 0; t < 2; t++)
                    {
                        GameObject g = Instantiate(borderPrefab, worldCanvas.transform);
                        g.transform.localPosition = pos + new Vector3(0, 0, -0.01f) + shifts[t];
                        g.GetComponent<Image>().color = village.player.color;
                        g.transform.eulerAngles = rotations[t];
                        g.name = "Village Border " + npos.ToString();
                    }
                } else {
                    // every other border that is not at the corner fist:

                    Vector3 offset = new Vector3();
                    if (Mathf.Pow(npos.x, 2) != Mathf.Pow(village.size, 2))
                    {
                        if (npos.z == village.size)
                        {
                            offset.y = 0.5f;
                        }
                        else if (npos.z == -village.size)
                        {
                            offset.y = -0.5f;
                        }
                    }
                    else if (Mathf.Pow(npos.z, 2) != Mathf.Pow(village.size, 2))
                    {
                        if (npos.x == village.size)
                        {
                            offset.x = 0.5f;
                        }
                        else if (npos.x == -village.size)
                        {
                            offset.x = -0.5f;
                        }
                    }

                    GameObject border = Instantiate(borderPrefab, worldCanvas.transform);
                    border.GetComponent<Image>().color = village.player.color;
                    border.transform.localPosition = pos + new Vector3(0, 0, -0.01f) + offset;
                    if (offset == new Vector3(0, 0.5f, 0) || offset == new Vector3(0, -0.5f, 0))
                    {
                        border.transform.eulerAngles = new Vector3(0, 0, 0);
                    } else if (offset == new Vector3(0.5f, 0, 0) || offset == new Vector3(-0.5f, 0, 0))
                    {
                        border.transform.eulerAngles = new Vector3(0, 90, 0);
                    }


                    border.name = "Village Border " + npos.ToString();
                }
            }
        }
    }

    /// <summary>
    /// changes some tile in the map
    /// </summary>
    /// <param name="newTile">the new tile, replacing the old one</param>
    /// <param name="pos">the position of the tile to replace</param>
    /// <returns>the new TileHandler</returns>
    public TileHandler SwitchTile(Tile newTile, Vector2Int pos)
    {
        TileHandler old = tiles[pos.x, pos.y];
        old.SwitchTile(newTile, 0f);

        return old;
    }

    /// <summary>
    /// places a village on the map and replace the tiles to the village
    /// </summary>
    /// <param name="player">the player own the new village</param>
    /// <param name="village">the vollage prefab (from the player manager)</param>
    /// <param name="pos">the position to place it on</param>
    /// <returns>the village tile handler</returns>
    public TileHandler SpawnVillage(PlayerManager player, Village village, Vector2Int pos)
    {
        TileHandler old = tiles[pos.x, pos.y];
        if (old.village != null)
            return null;

        GameManager.instance.SpawnInteractable(player, village.prefab.GetComponent<VillageController>(), old);

        TileHandler _new = SwitchTile(village.groundTile, pos);
        _new.villageOnTile = true;

        return _new;
    }

    /// <summary>
    /// spawns one new tile gameobject at the given position on the map
    /// </summary>
    /// <param name="tile">to tile to spawn</param>
    /// <param name="pos">the position of it</param>
    /// <returns>the created tile</returns>
    private TileHandler SpawnTile(Tile tile, Vector2Int pos)
    {
        GameObject obj = new GameObject("(Tile) " + tile.name);

        obj.transform.parent = tilesParent;
        obj.transform.localPosition = new Vector3(pos.x, 0, pos.y);

        TileHandler handler = obj.AddComponent<TileHandler>();
        handler.tileInfo = tile;
        if (tile.randomRotation)
            obj.transform.eulerAngles = new Vector3(obj.transform.eulerAngles.x, UnityEngine.Random.Range(0, 4) * 90, obj.transform.eulerAngles.z);


        currentTiles++;

        return handler;
    }

    /// <summary>
    /// clears the map
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < tilesParent.childCount; i++)
        {
            Transform child = tilesParent.GetChild(i);
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// chechs if there is enough space for all the bioms
    /// </summary>
    private bool EnoughSize()
    {
        int count = 0;
        for (int biomIndex = 0; biomIndex < Bioms.Length; biomIndex++)
        {
            count += Bioms[biomIndex].count;
        }

        return count <= size.x * size.y;
    }
}
