using UnityEngine;

public class DisableControllerShadows : MonoBehaviour
{
    bool _shadowsSwitchedOff;

    private void Update()
    {
        // The flag is set once every part has its mesh, so the search repeats every frame until
        // the controller model has loaded all its parts.
        if (!_shadowsSwitchedOff)
        {
            SwitchOffControllerShadows();
        }
    }

    void SwitchOffControllerShadows()
    {
        // Manually add the name of each controller part and it should be removed
        string[] parts = new[] { "body", "trigger", "trackpad", "lgrip", "rgrip", "sys_button", "button", "led", "trackpad_touch" };
        _shadowsSwitchedOff = true;

        foreach (var part in parts)
        {
            var child = transform.Find(part);
            if (child)
            {
                var mesh = child.GetComponent<MeshRenderer>();
                if (mesh)
                {
                    mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    continue;
                }
            }
            _shadowsSwitchedOff = false;
        }
    }
}
