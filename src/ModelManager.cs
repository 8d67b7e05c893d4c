/*
 * Manages detector models for display. Start registers every direct child of the active and
 * passive parents under its name, makes them all opaque, and then applies the visibility and
 * transparency set for each named model in the inspector. ToggleModel, SetModelTransparency and
 * the highlight methods all look models up by name in this registry and quietly do nothing when
 * the name is not there. Transparency and emission are set on each renderer's per-renderer
 * materials across the whole child tree of a model.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelManager : MonoBehaviour
{
	/// <summary>
	/// Keyed by GameObject name; filled only in Start, so lookups made before Start find nothing.
	/// </summary>
	private readonly Dictionary<string, GameObject> _modelObjects = new Dictionary<string, GameObject>();

	public GameObject ActiveModelsParent;
	public GameObject PassiveModelsParent;

	public bool InitialVisibilityActiveArichAerogelSupport;
	public float InitialTransparencyActiveArichAerogelSupport;
	public bool InitialVisibilityActiveArichModuleWindow;
	public float InitialTransparencyActiveArichModuleWindow;
	public bool InitialVisibilityActiveBklmGas;
	public float InitialTransparencyActiveBklmGas;
	public bool InitialVisibilityActiveBklmScint;
	public float InitialTransparencyActiveBklmScint;
	public bool InitialVisibilityActiveCdc;
	public float InitialTransparencyActiveCdc;
	public bool InitialVisibilityActiveEcl;
	public float InitialTransparencyActiveEcl;
	public bool InitialVisibilityActiveEklm;
	public float InitialTransparencyActiveEklm;
	public bool InitialVisibilityActivePxd;
	public float InitialTransparencyActivePxd;
	public bool InitialVisibilityActiveSvd;
	public float InitialTransparencyActiveSvd;
	public bool InitialVisibilityActiveTopCuttest;
	public float InitialTransparencyActiveTopCuttest;
	public bool InitialVisibilityActiveTopSensitive;
	public float InitialTransparencyActiveTopSensitive;
	public bool InitialVisibilityPassiveArich;
	public float InitialTransparencyPassiveArich;
	public bool InitialVisibilityPassiveBklm;
	public float InitialTransparencyPassiveBklm;
	public bool InitialVisibilityPassiveCdc;
	public float InitialTransparencyPassiveCdc;
	public bool InitialVisibilityPassiveCoil;
	public float InitialTransparencyPassiveCoil;
	public bool InitialVisibilityPassiveCryostat;
	public float InitialTransparencyPassiveCryostat;
	public bool InitialVisibilityPassiveIr;
	public float InitialTransparencyPassiveIr;
	public bool InitialVisibilityPassivePxd;
	public float InitialTransparencyPassivePxd;
	public bool InitialVisibilityPassiveSvd;
	public float InitialTransparencyPassiveSvd;
	public bool InitialVisibilityPassiveTop;
	public float InitialTransparencyPassiveTop;

	/// <summary>
	/// Alias for InitialVisibilityPassiveTop; Start reads the flag through this property.
	/// </summary>
	public bool InitialVisibility_Passive_TOP
	{
		get { return InitialVisibilityPassiveTop;}
		set { InitialVisibilityPassiveTop = value;}
	}

	/// <summary>
	/// Alias for InitialVisibilityPassiveSvd, read the same way in Start.
	/// </summary>
	public bool InitialVisibility_Passive_SVD
	{
		get { return InitialVisibilityPassiveSvd;}
		set { InitialVisibilityPassiveSvd = value;}
	}

	private void Start()
	{
		// Iterating a Transform visits only direct children. Names must be unique across both
		// parents, because Dictionary.Add throws on a repeated key.
		foreach (Transform modelTransform in ActiveModelsParent.transform)
		{
			_modelObjects.Add(modelTransform.gameObject.name, modelTransform.gameObject);
			SetModelTransparency(modelTransform.gameObject.name, 1.0f);
		}

		foreach (Transform modelTransform in PassiveModelsParent.transform)
		{
			_modelObjects.Add(modelTransform.gameObject.name, modelTransform.gameObject);
			SetModelTransparency(modelTransform.gameObject.name, 1.0f);
		}

		// Each model is first shown or hidden and then given its alpha; a model left out of this
		// list stays visible and opaque from the loop above.
		ToggleModel("Active_ARICH_AerogelSupport", InitialVisibilityActiveArichAerogelSupport);
		SetModelTransparency("Active_ARICH_AerogelSupport", InitialTransparencyActiveArichAerogelSupport);

		ToggleModel("Active_ARICH_ModuleWindow", InitialVisibilityActiveArichModuleWindow);
		SetModelTransparency("Active_ARICH_ModuleWindow", InitialTransparencyActiveArichModuleWindow);

		ToggleModel("Active_BKLM_Gas", InitialVisibilityActiveBklmGas);
		SetModelTransparency("Active_BKLM_Gas", InitialTransparencyActiveBklmGas);

		ToggleModel("Active_BKLM_Scint", InitialVisibilityActiveBklmScint);
		SetModelTransparency("Active_BKLM_Scint", InitialTransparencyActiveBklmScint);

		ToggleModel("Active_CDC", InitialVisibilityActiveCdc);
		SetModelTransparency("Active_CDC", InitialTransparencyActiveCdc);

		ToggleModel("Active_ECL", InitialVisibilityActiveEcl);
		SetModelTransparency("Active_ECL", InitialTransparencyActiveEcl);

		ToggleModel("Active_EKLM", InitialVisibilityActiveEklm);
		SetModelTransparency("Active_EKLM", InitialTransparencyActiveEklm);

		ToggleModel("Active_PXD", InitialVisibilityActivePxd);
		SetModelTransparency("Active_PXD", InitialTransparencyActivePxd);

		ToggleModel("Active_SVD", InitialVisibilityActiveSvd);
		SetModelTransparency("Active_SVD", InitialTransparencyActiveSvd);

		ToggleModel("Active_TOP_Cuttest", InitialVisibilityActiveTopCuttest);
		SetModelTransparency("Active_TOP_Cuttest", InitialTransparencyActiveTopCuttest);

		ToggleModel("Active_TOP_Sensitive", InitialVisibilityActiveTopSensitive);
		SetModelTransparency("Active_TOP_Sensitive", InitialTransparencyActiveTopSensitive);

		ToggleModel("Passive_ARICH", InitialVisibilityPassiveArich);
		SetModelTransparency("Passive_ARICH", InitialTransparencyPassiveArich);

		ToggleModel("Passive_BKLM", InitialVisibilityPassiveBklm);
		SetModelTransparency("Passive_BKLM", InitialTransparencyPassiveBklm);

		ToggleModel("Passive_CDC", InitialVisibilityPassiveCdc);
		SetModelTransparency("Passive_CDC", InitialTransparencyPassiveCdc);

		ToggleModel("Passive_Coil", InitialVisibilityPassiveCoil);
		SetModelTransparency("Passive_Coil", InitialTransparencyPassiveCoil);

		ToggleModel("Passive_Cryostat", InitialVisibilityPassiveCryostat);
		SetModelTransparency("Passive_Cryostat", InitialTransparencyPassiveCryostat);

		ToggleModel("Passive_IR", InitialVisibilityPassiveIr);
		SetModelTransparency("Passive_IR", InitialTransparencyPassiveIr);

		ToggleModel("Passive_PXD", InitialVisibilityPassivePxd);
		SetModelTransparency("Passive_PXD", InitialTransparencyPassivePxd);

		ToggleModel("Passive_SVD", InitialVisibility_Passive_SVD);
		SetModelTransparency("Passive_SVD", InitialTransparencyPassiveSvd);

		ToggleModel("Passive_TOP", InitialVisibility_Passive_TOP);
		SetModelTransparency("Passive_TOP", InitialTransparencyPassiveTop);
	}

	public void AddMeshColliderToGeometryModelObjects()
	{
		// Walks the whole tree under the common parent of the model parents.
		// GetComponentsInChildren skips inactive objects by default, so models hidden by
		// ToggleModel get no collider.
		Transform[] gameObjects = ActiveModelsParent.transform.parent.gameObject.GetComponentsInChildren<Transform>();
		foreach (Transform gameObject in gameObjects)
		{
			MeshFilter meshFilter = gameObject.gameObject.GetComponent<MeshFilter>();
			if (meshFilter)
			{
				// Every mesh object gets a convex trigger collider built from its mesh, which
				// reports overlaps but does not block movement.
				MeshCollider meshCollider = gameObject.gameObject.AddComponent<MeshCollider>();
				meshCollider.sharedMesh = meshFilter.mesh;
				meshCollider.convex = true;
				meshCollider.isTrigger = true;
			}
		}
	}

	public void ToggleModel(string modelName, bool onOffVal)
	{
		GameObject modelGameObject;
		// Unknown names do nothing, so a misspelt model name fails silently.
		if (_modelObjects.TryGetValue(modelName, out modelGameObject))
		{
			modelGameObject.SetActive(onOffVal);
		}
	}

	public void SetModelTransparency(string modelName, float val)
	{
		GameObject modelGameObject;
		if (_modelObjects.TryGetValue(modelName, out modelGameObject))
		{
			SetTransparencyForGameObjectAndChildren(modelGameObject, val);
		}
	}

	void SetTransparencyForGameObjectAndChildren(GameObject go, float newVal)
	{
		Transform[] gameObjects = go.GetComponentsInChildren<Transform>();
		foreach (Transform gameObject in gameObjects)
		{
			Renderer renderer = gameObject.gameObject.GetComponent<Renderer>();
			if (renderer)
			{
				// renderer.materials gives this renderer its own material instances, so changes
				// here do not reach other objects sharing the asset.
				Material[] materials = renderer.materials;
				for(int mat = 0; mat < materials.Length; mat++)
				{
					Color color = materials[mat].color;
					// Only alpha changes; the material's RGB is kept.
					materials[mat].color = new Color(color.r, color.g, color.b, newVal);

					// At alpha 1 or more the material is set back to opaque blending with depth
					// writes on, and renderQueue -1 returns it to the shader's own queue.
					if (newVal >= 1.0f)
					{
						materials[mat].SetFloat("_Mode", 0);
						materials[mat].SetInt("_SrcBlend", 1);
						materials[mat].SetInt("_DstBlend", 0);
						materials[mat].SetInt("_ZWrite", 1);
						materials[mat].DisableKeyword("_ALPHATEST_ON");
						materials[mat].DisableKeyword("_ALPHABLEND_ON");
						materials[mat].DisableKeyword("_ALPHAPREMULTIPLY_ON");
						materials[mat].renderQueue = -1;
					}
					else if (newVal < 1f)
					{
						// Below 1 the material switches to alpha blending with depth writes off
						// and queue 3000, so it draws after opaque geometry. A NaN alpha matches
						// neither branch and changes only the colour.
						materials[mat].SetFloat("_Mode", 2);
						materials[mat].SetInt("_SrcBlend", 5);
						materials[mat].SetInt("_DstBlend", 10);
						materials[mat].SetInt("_ZWrite", 0);
						materials[mat].DisableKeyword("_ALPHATEST_ON");
						materials[mat].EnableKeyword("_ALPHABLEND_ON");
						materials[mat].DisableKeyword("_ALPHAPREMULTIPLY_ON");
						materials[mat].renderQueue = 3000;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the alpha of the first renderer found, starting with the object itself, or 1 when
	/// the tree has no active renderer.
	/// </summary>
	private float GetTransparencyValueFromGameObjectsChildren(GameObject go)
	{
		Transform[] gameObjects = go.GetComponentsInChildren<Transform>();
		foreach (Transform gameObject in gameObjects)
		{
			Renderer renderer = gameObject.gameObject.GetComponent<Renderer>();
			if (renderer)
			{
				return renderer.material.color.a;
			}
		}
		return 1.0f;
	}

	public void HighlightDetector(string detectorName)
	{
		var activeModelName = string.Empty;
		var activeModelName2 = string.Empty;

		// Maps a short detector name to the one or two registered models that show it; TOP, ARICH
		// and BKLM each have two parts.
		switch (detectorName)
		{
			case "PXD":
				activeModelName = "Active_PXD";
				break;
			case "SVD":
				activeModelName = "Active_SVD";
				break;
			case "CDC":
				activeModelName = "Active_CDC";
				break;
			case "TOP":
				activeModelName = "Active_TOP_Sensitive";
				activeModelName2 = "Active_TOP_Cuttest";
				break;
			case "ARICH":
				activeModelName = "Active_ARICH_AerogelSupport";
				activeModelName2 = "Active_ARICH_ModuleWindow";
				break;
			case "ECL":
				activeModelName = "Active_ECL";
				break;
			case "BKLM":
				activeModelName = "Active_BKLM_Scint";
				activeModelName2 = "Active_BKLM_Gas";
				break;
			case "EKLM":
				activeModelName = "Active_EKLM";
				break;
		}

		GameObject modelGameObject;
		if (_modelObjects.TryGetValue(activeModelName, out modelGameObject))
		{
			// An emission of 0.3 on each channel adds a grey glow over the model's own colour.
			SetMaterialEmissionForGameObjectAndChildren(modelGameObject, 0.3f);
		}
		if (_modelObjects.TryGetValue(activeModelName2, out modelGameObject))
		{
			SetMaterialEmissionForGameObjectAndChildren(modelGameObject, 0.3f);
		}
	}

	public void DeHighlightDetector(string detectorName)
	{
		var activeModelName = string.Empty;
		var activeModelName2 = string.Empty;

		switch (detectorName)
		{
			case "PXD":
				activeModelName = "Active_PXD";
				break;
			case "SVD":
				activeModelName = "Active_SVD";
				break;
			case "CDC":
				activeModelName = "Active_CDC";
				break;
			case "TOP":
				activeModelName = "Active_TOP_Sensitive";
				activeModelName2 = "Active_TOP_Cuttest";
				break;
			case "ARICH":
				activeModelName = "Active_ARICH_AerogelSupport";
				activeModelName2 = "Active_ARICH_ModuleWindow";
				break;
			case "ECL":
				activeModelName = "Active_ECL";
				break;
			case "BKLM":
				activeModelName = "Active_BKLM_Scint";
				activeModelName2 = "Active_BKLM_Gas";
				break;
			case "EKLM":
				activeModelName = "Active_EKLM";
				break;
		}

		GameObject modelGameObject;
		if (_modelObjects.TryGetValue(activeModelName, out modelGameObject))
		{
			// Zero emission is black, which removes the glow that HighlightDetector added.
			SetMaterialEmissionForGameObjectAndChildren(modelGameObject, 0.0f);
		}
		if (_modelObjects.TryGetValue(activeModelName2, out modelGameObject))
		{
			SetMaterialEmissionForGameObjectAndChildren(modelGameObject, 0.0f);
		}
	}

	/// <summary>
	/// Enables the emission keyword on every material in the tree and sets a grey emission colour
	/// whose three channels all equal newVal.
	/// </summary>
	void SetMaterialEmissionForGameObjectAndChildren(GameObject go, float newVal)
	{
		var gameObjects = go.GetComponentsInChildren<Transform>();
		foreach (var gameObject in gameObjects)
		{
			var renderer = gameObject.gameObject.GetComponent<Renderer>();
			if (renderer)
			{
				var materials = renderer.materials;
				for (var mat = 0; mat < materials.Length; mat++)
				{
					materials[mat].EnableKeyword("_EMISSION");
					materials[mat].SetColor("_EmissionColor", new Color(newVal, newVal, newVal));
				}
			}
		}
	}
}
