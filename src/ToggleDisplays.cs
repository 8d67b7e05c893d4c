/*
 * Switches a canvas between its DetectorText child, whose text SetText replaces, and its
 * EventSprite child, showing one and hiding the other; both children are looked up by name in
 * Start.
 */
using UnityEngine;
using TMPro;

public class ToggleDisplays : MonoBehaviour {
    
    private GameObject textObject;
    private GameObject spriteObject;
    private TextMeshPro _textMeshPro;
    
    // Use this for initialization
    void Start () {
        textObject = transform.Find("DetectorText").gameObject;
        spriteObject = transform.Find("EventSprite").gameObject;
        _textMeshPro = textObject.GetComponent<TextMeshPro>();
    }
	
    public void SetText(string input)
    {
        _textMeshPro.text = input;
    }

    public void SwitchDisplays(bool active)
    {
        if (textObject.activeSelf != active)
        {
            textObject.SetActive(active);
            spriteObject.SetActive(!active);
        }
    }
}
