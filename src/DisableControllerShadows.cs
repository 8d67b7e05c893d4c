using UnityEngine;

public class DisableControllerShadows : MonoBehaviour
{
    bool _shadowsSwitchedOff;

    private void Update()
    {
        // The flag is set after the first mesh is found, so the search repeats every frame until
        // the controller model has loaded its parts.
        if (!_shadowsSwitchedOff)
        {
            SwitchOffControllerShadows();
        }
    }

    void SwitchOffControllerShadows()
    {
        // Manually add the name of each controller part and it should be removed
        string[] parts = new[] { "body", "trigger", "trackpad", "lgrip", "rgrip", "sys_button", "button", "led", "trackpad_touch" };

        foreach (var part in parts)
        {
            var child = transform.Find(part);
            if (child)
            {
                var mesh = (MeshRenderer)child.GetComponent("MeshRenderer");
                if (mesh)
                {
                    mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    // One switched part is enough to stop the search; parts that load later keep
                    // casting shadows.
                    _shadowsSwitchedOff = true;
                }
            }
        }
    }
}
