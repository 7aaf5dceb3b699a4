// Stand-in for NGUI's UIToggledObjects: the objects of a toggle's tab are active while the toggle is on.
using System.Collections.Generic;
using UnityEngine;

public class UIToggledObjects : MonoBehaviour
{
    public List<GameObject> activate = new List<GameObject>();
    UIToggle toggle;

    void Awake()
    {
        toggle = GetComponent<UIToggle>();
        EventDelegate.Add(toggle.onChange, Toggle);
        Toggle();
    }

    void Toggle()
    {
        foreach (GameObject go in activate) go.SetActive(toggle.value);
    }
}
