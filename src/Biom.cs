/*
 * Data asset grouping one biome's tiles, its border tile, the village asset settlers found here,
 * and counters.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "Biom", menuName = "Custom/Biom")]
public class Biom : ScriptableObject
{
    public List<Tile> mapGenerationTiles = new List<Tile>();
    [HideInInspector]
    public List<Tile> tiles = new List<Tile>();
    public Tile borderTile;
    public Village village;
    public int count = 0;
    public int id;
}
