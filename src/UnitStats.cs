/*
 * Per-unit data asset; cost is what VillageController.BuyUnit subtracts from production coins.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UnitStats", menuName = "Custom/UnitStats")]
public class UnitStats : ScriptableObject
{
    public int cost = 1;
    public int movesPerTurn = 1;
    public int viewDistance = 2;
    [Space]
    public int fpt;
    public float defense;
    public float attack;
}
