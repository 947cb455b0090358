/*
 * One entry of a village's unit build menu: assigning unit fills the icon, name and cost, and
 * wires the click to buy that unit and close the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class UnitMenuItemHandler : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI label;
    public TextMeshProUGUI coinLabel;

    Button button;
    VillageController village;
    LocalUnit _unit;
    public LocalUnit unit
    {
        get { return _unit; }
        set
        {
            this.button = GetComponent<Button>();
            // The village is found five parents up, then among that object's ancestors.
            this.village = transform.parent.parent.parent.parent.parent.GetComponentInParent<VillageController>();
            _unit = value;
            icon.sprite = _unit.icon;
            label.text = _unit.name;
            coinLabel.text = _unit.stats.cost.ToString();
            button.onClick.AddListener(delegate { village.BuyUnit(_unit); });
            button.onClick.AddListener(delegate { village.BuildMenu.gameObject.SetActive(false); });
        }
    }

    bool _interactable;
    /// <summary>
    /// Must be set after unit, since the unit setter is what fetches the button.
    /// </summary>
    public bool interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            button.interactable = _interactable;
        }
    }
}
