using System.Collections.Generic;
using UnityEngine;

public abstract class Interacable : MonoBehaviour
{
    public bool hideUI = true;
    public bool cameraTarget = false;
    [HideInInspector]
    public PlayerManager player;

    List<GameObject> ui = new List<GameObject>();

    protected bool inFocus = false;

    private void Awake()
    {
        //Adds any child game object that has an attached Canvas
        foreach (Transform child in transform)
        {
            if (child.GetComponent<Canvas>() != null)
                ui.Add(child.gameObject);
        }

        //Hides the UI (Fixes: every player can see everyone's UI)
        ShowUI(false);

        //Registers on callback the next turn event
        GameManager.instance.AddNextTurnCallback(this);
    }

    protected void ShowUI(bool b)
    {
        // Activate every UI gameObject
        if (ui.Count > 0)
        {
            foreach (var item in ui)
            {
                if (item != null)
                    item.SetActive(b);
            }
        }
    }

    /// <summary>
    /// Used to call events related to starting a new turn.
    /// </summary>
    public virtual void StartTurn() { }
    public virtual void OnFocus()
    {
        inFocus = true;
        ShowUI(true);
    }
    public virtual void OnUnfocus()
    {
        inFocus = false;
        if (ui.Count > 0)
            ShowUI(false);
        GameManager.instance.map.DeleteHighlights();
    }

    private void OnDestroy()
    {
        GameManager.instance.OnStartTurn -= StartTurn;
    }
}
