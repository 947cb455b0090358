/*
 * A named research item with a cost. ByName searches the game manager's list ignoring case and
 * returns the first match, or null if none matches.
 */
using UnityEngine;

[System.Serializable]
public class Technology
{
    public string name;
    public int cost;

    public static Technology ByName(string name)
    {
        foreach (Technology tech in GameManager.instance.technologies)
        {
            if (tech.name.ToLower().Equals(name.ToLower())) return tech;
        }

        return null;
    }
}
