/*
 * Keeps one line-drawing child per particle type. ReceiveData stores a copy of the type-to-list
 * map and destroys the previous drawers. Then, only when this object is active, DrawLines
 * instantiates PathLineDrawerPrefab under it for each type and passes that type's list to its
 * PathLinesController. The show and hide methods act only on the drawers made this way, either all
 * at once or one type by name.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class PathLinesManager : MonoBehaviour
{
    public GameObject PathLineDrawerPrefab;
    public Dictionary<string, List<ParticleData>> FocusedParticlesDataByType;

    public Dictionary<string, List<ParticleData>> ParticlesDataByType = new Dictionary<string, List<ParticleData>>(); // all particle data

    private readonly Dictionary<string, PathLinesController> _pathLinesControllersByParticleType =
        new Dictionary<string, PathLinesController>();

    // Receiver
    public void ReceiveData([NotNull] Dictionary<string, List<ParticleData>> particlesDataByType)
    {
        if (particlesDataByType == null)
        {
            throw new ArgumentNullException("particlesDataByType");
        }
        
        if (ParticlesDataByType != null)
        {
            ParticlesDataByType.Clear();
        }

        // Drawers are destroyed and the map is cleared before DrawLines adds the new types, so Add
        // never meets a key left over from the last data set.
        foreach (var pair in _pathLinesControllersByParticleType)
        {
            Destroy(pair.Value.gameObject);
        }

        _pathLinesControllersByParticleType.Clear();
        // The copy has its own keys, so later changes to the caller's dictionary do not alter it,
        // while the lists themselves stay shared.
        ParticlesDataByType = new Dictionary<string, List<ParticleData>>(particlesDataByType); // Save data
        
        // While inactive, the data is only stored; no drawers exist, so the display methods have
        // nothing to act on.
        if (gameObject.activeSelf)
        {
            DrawLines();
        }
    }

    // Draw
    private void DrawLines()
    {
        foreach (KeyValuePair<string, List<ParticleData>> pair in ParticlesDataByType)
        {
            GameObject myDrawer =
                Instantiate(PathLineDrawerPrefab, transform); // Create line drawer
            myDrawer.transform.localPosition = Vector3.zero;

            _pathLinesControllersByParticleType
                .Add(pair.Key, myDrawer.GetComponent<PathLinesController>()); // Save GameObject reference

            myDrawer.GetComponent<PathLinesController>().ReceiveData(pair.Value);
        }
    }
    
    public void HideAllLines()
    {
        foreach (var pair in _pathLinesControllersByParticleType)
        {
            pair.Value.SetDisplayState(false);
        }
    }
    
    public void ShowAllLines()
    {
        foreach (var pair in _pathLinesControllersByParticleType)
        {
            pair.Value.SetDisplayState(true);
        }
    }
    
    public void SetDisplayStateByParticleType(string particleType, bool bStateOnOff)
    {
        PathLinesController controller;
        // An unknown type is ignored.
        if (_pathLinesControllersByParticleType.TryGetValue(particleType, out controller))
        {
            controller.SetDisplayState(bStateOnOff);
        }
    }
}
