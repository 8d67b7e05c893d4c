/*
 * Highlights the detector part that the controller's Pointer is aimed at and shows its description
 * on two event canvases. Each frame it reads the Pointer's selected tag. When that tag marks an
 * active part and differs from the last one, the old part gets its material back, every object
 * with the new tag gets a HighlightColor copy, and the text goes to both ToggleDisplays. Any other
 * tag restores the last part and hides the text. _previousTag and _originalMaterial carry the
 * highlighted tag and its material between these steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextHandler : MonoBehaviour
{
    public Color HighlightColor = Color.white;
    /// <summary>
    /// German is read only in CreateDictionary, which Start calls once, so switching it later does
    /// not change the texts.
    /// </summary>
    public bool German = false;
    public bool UseLeftController = false;
    /// <summary>
    /// Each description array holds the English text at index 0 and the German text at index 1;
    /// CreateDictionary picks one of them per tag.
    /// </summary>
    public string[] DescriptionPXD = { "This is the Pixel detector (PXD). It is the innermost part of Belle II and responsible to accurately measure the tracks of charged particles.",
                                       "Das ist der Pixel Detector (PXD). Er ist das zentrale Element von Belle II und vermisst die Spuren von geladenen Teilchen mit hoher Präzision." };
    public string[] DescriptionSVD = { "This is the Silicon Vertex Detector (SVD). It is the second innermost detector and has the same purpose as the PXD, to measure the tracks of charged particles.",
                                       "Das ist der Silicon Vertex Detector (SVD). Er befindet sich direkt nach dem PXD und hat den selben Zweck, die Vermessung der Spuren geladener Teilchen." };
    public string[] DescriptionCDC = { "This is the Central Drift Chamber (CDC). Its purpose is to identify the type of charged particles and to measure their tracks.",
                                       "Das ist die Central Drift Chamber (CDC). Die Aufgabe der CDC ist es die Art der geladenen Teilchen zu bestimmen und ihre Spuren zu vermessen." };
    public string[] DescriptionTOP = { "This the Time Of Propagation detector (TOP). It uses so called Cherenkov light to distinguish between different particle types.",
                                       "Das ist der Time Of Propagation Detektor (TOP). Er nutzt sogenannte Cherenkov Strahlung um die Art eines Teilchens zu identifizieren." };
    public string[] DescriptionARICH = { "This is the Aerogel Ring Imaging Cherenkov counter (ARICH). As the TOP detector it is responsible for particle identification with the help of Cherenkov light.",
                                         "Das ist der Aerogel Ring Imaging Cherenkov Counter (ARICH). Wie der TOP Detektor, nutzt er Cherenkov Strahlung um verschiedene Teilchenarten zu identifizieren." };
    public string[] DescriptionECL = { "This is the Electromagnetic Calorimeter (ECL). This is the part of the detector where the energies of the particles are measured.",
                                       "Das ist das Electromagnetic Calorimeter (ECL). Hiermit werden die Energien der verschiedenen Teilchen gemessen." };
    public string[] DescriptionEKLM = { "This is the Endcap K<sub>L</sub> and Muon detector (EKLM). K<sub>L</sub>s and Muons are the only (detectable) particles, who reach this part of the detector. Here, their energy and momentum is measured.",
                                        "Das ist der Endcap K<sub>L</sub> and Muon Detector (EKLM). Dieser Detektor misst die Energien und Impulse von K<sub>L</sub> und Myonen, den einzigen (messbaren) Teilchen, die diesen Detektor erreichen können." };
    public string[] DescriptionBKLM = { "This is the Barrel K<sub>L</sub> and Muon detector (BKLM). K<sub>L</sub>s and Muons are the only (detectable) particles, who reach this part of the detector. Here, their energy and momentum is measured.",
                                        "Das ist der Endcap K<sub>L</sub> and Muon Detector (BKLM). Dieser Detektor misst die Energien und Impulse von K<sub>L</sub> und Myonen, den einzigen (messbaren) Teilchen, die diesen Detektor erreichen können." };
   
    /// <summary>
    /// An empty _previousTag means nothing is highlighted; SetOriginalMaterial relies on that to
    /// skip work.
    /// </summary>
    private string _previousTag = string.Empty; // Start
    private string _tag = string.Empty; // Current

    /// <summary>
    /// Taken from the first tagged object at highlight time and put back on every object with that
    /// tag on restore.
    /// </summary>
    private Material _originalMaterial; // Store original material

    private GameObject _controller;
    private Pointer _pointer;

    private List<Renderer> _renderer = new List<Renderer>();

    private Dictionary<string, string> detDescriptions = new Dictionary<string, string>();
    private ToggleDisplays toggle1;
    private ToggleDisplays toggle2;

    void Start()
    {
        CreateDictionary();

        toggle1 = Utility.GetEventCanvasI().GetComponent<ToggleDisplays>();
        toggle2 = Utility.GetEventCanvasII().GetComponent<ToggleDisplays>();
    }

    void Update()
    {
        // Until a Pointer is found on the chosen controller, the whole frame is skipped.
        if (!FindPointer()) return; // Find pointer

        _tag = _pointer.GetTagSelected(); // Get current tag

        // Any tag containing "Active_" qualifies, even one with no description, which then shows
        // empty text; "ARICH_Envelope" is the single exception added by name.
        if (_tag.Contains("Active_") || _tag == "ARICH_Envelope")
        {
            // A changed tag first restores the old part, then highlights the new one; e.g. moving
            // from Active_PXD to Active_SVD returns the PXD objects to their material before the
            // SVD objects turn HighlightColor.
            if (_previousTag != _tag) // If tag changed
            {
                SetOriginalMaterial(); // Set previous tag to original material
                SetHighlightMaterial(); // Set current tag to highlight material
                ActivateCanvas(true);
            }
        }
        else
        {
            // This branch runs every frame the pointer is off a part. Restoring does nothing after
            // the first time because _previousTag is cleared, but the canvases still get empty
            // text and SwitchDisplays(false) each frame.
            SetOriginalMaterial();
            ActivateCanvas(false);
        }
    }

    void SetHighlightMaterial()
    {
        if (_tag == _previousTag) return; // Do only on new tags

        FindAndSetMaterial(_tag);
        _previousTag = _tag; // Save tag
    }

    void SetOriginalMaterial()
    {
        // Before any highlight there is no saved material to restore.
        if (_originalMaterial == null) return; // Wait until first run complete
        if (_previousTag == string.Empty) return; // Do only on real tags

        FindAndSetOrigMaterial(_previousTag);
        _previousTag = string.Empty;
    }

    void FindAndSetMaterial(string tag)
    {
        // If no object carries the tag, the loop does nothing and _originalMaterial stays from the
        // last highlight.
        GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);
        Material highlightMaterial = null;

        for (int i = 0; i < objects.Length; i++)
        {
            Renderer interactiveRenderer = objects[i].GetComponent<Renderer>();

            // All tagged objects share one highlight copy made from the first object's material.
            // Objects with differing materials therefore all look the same and, on restore, all
            // get the first object's material back.
            if (i == 0)
            {
                _originalMaterial = interactiveRenderer.material;
                highlightMaterial = new Material(_originalMaterial);
                highlightMaterial.color = HighlightColor;
            }

            interactiveRenderer.material = highlightMaterial;
            _renderer.Add(interactiveRenderer);
        }
    }

    void FindAndSetOrigMaterial(string tag)
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);

        for (int i = 0; i < objects.Length; i++)
        {
            Renderer interactiveRenderer = objects[i].GetComponent<Renderer>();
            // The highlighted copy that the objects share is destroyed before the original is
            // put back.
            if (i == 0)
            {
                Destroy(interactiveRenderer.sharedMaterial);
            }
            interactiveRenderer.material = _originalMaterial;
            interactiveRenderer.material.color = _originalMaterial.color;
        }
    }

    /// <summary>
    /// Unknown tags yield an empty string, which ActivateCanvas shows as blank text.
    /// </summary>
    string Description(string tag)
    {
        string returnStr = string.Empty;
        if (detDescriptions.ContainsKey(tag))
        {
            returnStr = detDescriptions[tag];
        }

        return returnStr;
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so this may only run once; both TOP tags share one
    /// text and both ARICH tags another.
    /// </summary>
    void CreateDictionary()
    {
        int index = 0;
        if (German) { index = 1; }

        detDescriptions.Add("Active_PXD", DescriptionPXD[index]);
        detDescriptions.Add("Active_SVD", DescriptionSVD[index]);
        detDescriptions.Add("Active_CDC", DescriptionCDC[index]);

        detDescriptions.Add("Active_TOP_Sensitive", DescriptionTOP[index]);
        detDescriptions.Add("Active_TOP_Scintilator", DescriptionTOP[index]);

        detDescriptions.Add("Active_ARICH", DescriptionARICH[index]);
        detDescriptions.Add("ARICH_Envelope", DescriptionARICH[index]);

        detDescriptions.Add("Active_ECL", DescriptionECL[index]);

        detDescriptions.Add("Active_EKLM", DescriptionEKLM[index]);
        detDescriptions.Add("Active_BKLM", DescriptionBKLM[index]);
    }


    private void ActivateCanvas(bool active)
    {
        string myText = Description(_tag);
        // The text is set even when hiding, and a missing canvas logs a message on every call,
        // which can be every frame.
        if (toggle1 != null)
        {
            toggle1.SetText(myText);
            toggle1.SwitchDisplays(active);
        }
        else
        {
            Debug.Log("canvas1 not found");
        }

        if (toggle2 != null)
        {
            toggle2.SetText(myText);
            toggle2.SwitchDisplays(active);
        }

        else
        {
            Debug.Log("canvas2 not found");
        }
    }

    private bool FindPointer()
    {
        // The controller is searched by tag each frame until its Pointer is found; the return uses
        // Unity's object-to-bool conversion, false while no Pointer exists.
        if (!_pointer)
        {
            if (UseLeftController)
                _controller = GameObject.FindWithTag("ControllerLeft");
            else
                _controller = GameObject.FindWithTag("ControllerRight");

            if (_controller)
                _pointer = _controller.GetComponent<Pointer>();
        }


        return _pointer;
    }
}
