/*
 * Drives one button in the research tree. Awake draws an arrow to each prerequisite node, prepares
 * the researched colours and hooks the click to a confirmation prompt. Start fetches the village
 * from the enclosing menu and does the first refresh. On each research event, OnNewResearch
 * recolours a researched node and enables it. An unresearched node is enabled only when its
 * prerequisites are done and the village can pay its cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ResearchNodeHandler : MonoBehaviour
{
    [SerializeField]
    Color researchedColor = new Color(68 / 255f, 198 / 255f, 176 / 255f);

    List<GameObject> arrows = new List<GameObject>();
    /// <summary>
    /// Set for nodes with no prerequisites; such nodes skip every refresh, so their button stays
    /// disabled.
    /// </summary>
    bool start = false;
    public List<ResearchNodeHandler> previous;
    public string technologyName;
    Technology technology;
    public TextMeshProUGUI CostText;

    TextMeshProUGUI label;
    Button button;
    ColorBlock researchedColors;
    VillageController village;


    void Awake()
    {
        button = GetComponent<Button>();
        if (previous.Count == 0)
            start = true;
        for (int i = 0; i < previous.Count; i++)
        {
            //instantiate arrow
            GameObject arrow = Instantiate(GetComponentInParent<ResearchMenu>().arrowPrefab, transform);
            // The arrow is half the node distance long and is rotated to point from the
            // prerequisite to this node; a prerequisite 100 units to the left gives a 50-wide
            // arrow at 0 degrees.
            float dist = Vector3.Distance(transform.position, previous[i].transform.position);
            RectTransform rt = arrow.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(dist * 0.5f, rt.sizeDelta.y);
            arrow.transform.localPosition = (previous[i].transform.position - transform.position) * 0.5f;

            Vector3 dif = transform.position - previous[i].transform.position;
            float rot_z = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
            arrow.transform.rotation = Quaternion.AngleAxis(rot_z, Vector3.forward);
            arrows.Add(arrow);
        }
        // The researched look uses one colour for every button state, so the button doesn't change
        // on hover or press.
        ColorBlock colorBlock = button.colors;
        colorBlock.normalColor = researchedColor;
        colorBlock.selectedColor = researchedColor;
        colorBlock.pressedColor = researchedColor;
        colorBlock.highlightedColor = researchedColor;
        researchedColors = colorBlock;
        label = GetComponentInChildren<TextMeshProUGUI>();
        technology = Technology.ByName(technologyName);
        button.onClick.AddListener(delegate { GameManager.instance.player.OpenPermissionMenu("Research " + technology.name + " for " + technology.cost + " Production Coins?", delegate { Research(); }); });
        button.interactable = false;
        GameManager.instance.OnResearch += OnNewResearch;
    }

    private void Start()
    {
        // Fetched before the first refresh because OnNewResearch reads the village's coins.
        village = transform.parent.parent.parent.GetComponentInParent<ResearchMenu>().village;
        OnNewResearch();
        if(technology != null)
            CostText.text = technology.cost.ToString();
    }
    public void Research()
    {
        GameManager.instance.player.Research(technology,village);
    }

    public void OnNewResearch()
    {
        if (start)
            return;
        if(GameManager.instance.player.IsResearched(technology))
        {
            SetColorBlock(researchedColors);
            button.interactable = true;
        }
        else
        {
            // A prerequisite counts as met when it is researched or is a start node.
            bool unlocked = true;
            foreach(ResearchNodeHandler prevNode in previous)
            {
                if (GameManager.instance.player.IsResearched(prevNode.technology))
                    continue;
                if(prevNode.start)
                    continue;
                unlocked = false;
                break;
            }
            button.interactable = false;
            // A cost of 5 with 4 coins keeps an unlocked node disabled.
            if (unlocked && village.productionCoins >= technology.cost)
                button.interactable = true;

        }
    }

    void SetColorBlock(ColorBlock colors)
    {
        button.colors = colors;
    }

    private void OnValidate()
    {
        label = GetComponentInChildren<TextMeshProUGUI>();
        // Editor-side helper: an empty label takes the object's name.
        if(label.text == string.Empty)
        {
            label.text = transform.name;
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < arrows.Count; i++)
            Destroy(arrows[i]);
        // Unsubscribing stops the research event from reaching this destroyed node.
        GameManager.instance.OnResearch -= OnNewResearch;
    }
}
