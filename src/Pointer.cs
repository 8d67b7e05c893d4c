/*
 * Shows a thin unlit beam in front of this object while the tracked controller's trigger is held.
 * During those frames it casts a ray forward and stores the tag of the collider it hits.
 * GetTagSelected returns that stored tag, which stays unchanged when the ray misses or the trigger
 * is released. Nothing happens while Activated is false.
 */
using UnityEngine;

public class Pointer : MonoBehaviour
{
    public bool Activated = false;
    public float thickness = 0.002f;
    public Color color;

    private GameObject _holder;
    private GameObject _pointer;
    private SteamVR_TrackedController _controller;
    private string _tag = string.Empty;

    public string GetTagSelected()
    {
        return _tag;
    }

    void Start()
    {
        // When Activated is false at Start, the pointer beam is built by the first Update after it
        // is turned on.
        if(!Activated) return;

        // An empty parent that keeps the beam aligned with this object's position and rotation.
        _holder = new GameObject();
        _holder.transform.parent = this.transform;
        _holder.transform.localPosition = Vector3.zero;
        _holder.transform.localRotation = Quaternion.identity;

        _pointer = GameObject.CreatePrimitive(PrimitiveType.Cube);
        _pointer.transform.parent = _holder.transform;
        // Stretched to 100 units on local Z and centred at 50, the cube runs from the origin to
        // 100 units ahead, along the raycast.
        _pointer.transform.localScale = new Vector3(thickness, thickness, 100f);
        _pointer.transform.localPosition = new Vector3(0f, 0f, 50f);
        _pointer.transform.localRotation = Quaternion.identity;

        // The primitive's collider is removed so the beam takes no part in physics or raycasts.
        BoxCollider box = _pointer.GetComponent<BoxCollider>();
        if(box)
            Destroy(box);

        Material newMaterial = new Material(Shader.Find("Unlit/Color"));
        newMaterial.SetColor("_Color", color);
        _pointer.GetComponent<MeshRenderer>().material = newMaterial;
    }

    void Update()
    {
        if (Activated)
        {
            if (!_controller)
            {
                _controller = GetComponent<SteamVR_TrackedController>();
            }

            if (!_pointer)
            {
                Start();
            }

            if (_controller.triggerPressed)
            {
                _pointer.SetActive(true);
            }
            else
            {
                _pointer.SetActive(false); // immediately return
                return;
            }
            
            Ray raycast = new Ray(this.transform.position, this.transform.forward);
            RaycastHit hit;
            bool bHit = Physics.Raycast(raycast, out hit);

            if (bHit)
                _tag = hit.collider.tag;
        }
    }
}
