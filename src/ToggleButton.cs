/*
 * Switches between two child objects that show the on and off states, and can act as one button in
 * a radio-style group. Awake applies the initial value and caches the group's buttons from the
 * parent transform. Toggle flips this button and, when grouping is enabled, turns each other
 * cached button off. IsOn is read from the on-state object's active flag, so the objects
 * themselves hold the state. The change and click callbacks receive the new value and the object
 * now shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToggleButton : MonoBehaviour
{
    [SerializeField]
    private GameObject isOnState;
    [SerializeField]
    private GameObject isOffState;
    [SerializeField]
    private bool allowSwitchOff;
    [SerializeField]
    private Transform parent;
    [SerializeField]
    private bool alwaysRefresh;
    [SerializeField]
    private bool initialValue;
    [SerializeField]
    private bool resetInitialOnEnable;

    public Action<bool, GameObject> OnToggleButtonClick;
    public Action<bool, GameObject> OnToggleButtonChanged;

    [SerializeField]
    private bool parentAsToggleGroup = true;
    [SerializeField]
    private bool searchInChildren = true;

    private ToggleButton[] allButtonsInGroup = new ToggleButton[0];

    public bool InitialValue
    {
        set { initialValue = value; }
    }

    private void Awake()
    {
        IsOn = initialValue;
        Refresh();
    }

    private void OnEnable()
    {
        if (resetInitialOnEnable)
            IsOn = initialValue;
    }

    private void Refresh()
    {
        // Without an assigned parent, the transform's own parent defines the group.
        if (parent == null)
            parent = transform.parent;

        // GetComponentsInChildren also finds deeper descendants and this button itself; the else
        // branch keeps only direct children.
        if (searchInChildren)
            allButtonsInGroup = parent.GetComponentsInChildren<ToggleButton>();
        else
        {
            var allButtons = new List<ToggleButton>();
            for (var i = 0; i < parent.childCount; i++)
            {
                var buttonInChild = parent.GetChild(i).GetComponent<ToggleButton>();
                if (buttonInChild != null)
                    allButtons.Add(buttonInChild);
            }

            allButtonsInGroup = allButtons.ToArray();
        }
    }

    public GameObject ActiveState
    {
        get { return IsOn ? isOnState : isOffState; }
    }

    public bool IsOn
    {
        get { return isOnState.activeSelf; }
        set
        {
            // Callbacks fire only on an actual change, so assigning the current value does
            // nothing.
            if (isOnState.activeSelf != value)
            {
                isOnState.SetActive(value);
                isOffState.SetActive(!value);

                if (OnToggleButtonChanged != null)
                    OnToggleButtonChanged(IsOn, ActiveState);
            }
        }
    }

    public void Toggle()
    {
        // Without allowSwitchOff, a click on a button that is already on is ignored, as in a radio
        // group.
        if (!allowSwitchOff && IsOn)
            return;

        IsOn = !IsOn;
        if (OnToggleButtonClick != null)
            OnToggleButtonClick(IsOn, ActiveState);

        if (parentAsToggleGroup)
        {
            if (alwaysRefresh)
                Refresh();

            foreach (var button in allButtonsInGroup)
            {
                // Equals(null) uses Unity's object comparison, which skips buttons destroyed since
                // the last Refresh.
                if (!button.Equals(this) && !button.Equals(null))
                    button.IsOn = false;
            }
        }
    }
}
