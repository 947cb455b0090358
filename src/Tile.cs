/*
 * Data asset describing one tile type: its prefab, resource flags, research requirement and
 * economy values. Its modifications list the tile types it can be turned into. TileHandler offers
 * one only when its requiredTechnology is researched and its productionCost fits the village's
 * coins, and adds productionCoinsPerTurn each turn.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Tile", menuName = "Custom/Tile")]
public class Tile : ScriptableObject
{
    [HideInInspector]
    public GameObject tilePrefab;
    [HideInInspector]
    public bool standable;
    [HideInInspector]
    public bool randomRotation = true;
    [HideInInspector]
    public int prop;
    [HideInInspector]
    public bool IsRecource = false;
    [HideInInspector]
    public bool advanced = false;
    [HideInInspector]
    public bool inMapGeneration = true;
    [HideInInspector]
    public string requiredTechnology;
    [HideInInspector]
    public Sprite recourceIcon;
    [Space]
    public Tile[] modifications;
    [HideInInspector]
    public Biom biom;
    [HideInInspector]
    public int id;
    [HideInInspector]
    public int productionCost = 1;
    [HideInInspector]
    public int productionCoinsPerTurn = 0;
    //generation
    [HideInInspector]
    public float countPerHoundred = 0;
    [HideInInspector]
    public int distance = 0;
}
