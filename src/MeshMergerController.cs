/*
 * Performs the same startup merge as MeshMerger, joining every object tagged with a group name
 * into one mesh on the parent of that name, with a collider, the first child's material and
 * optional shadow removal. In addition it logs the vertex count of each piece before merging it.
 * The groups, the order of steps and the need for a MeshFilter on every tagged object are the
 * same.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshMergerController : MonoBehaviour
{
	public bool NoShadows = true;

	private void Start()
	{
		// Loop over all parent objects
		string[] parents = new string[] {
			"Active_ECL", "Active_SVD", "Active_PXD", "Active_BKLM",
			"Active_TOP_Sensitive", "Active_TOP_Scintilator", "Active_ARICH",
			"Active_CDC", "ARICH_Envelope", "Passive_CDC", "Hangar_Bars", "Hangar_Walls"
		};
		foreach (string parentName in parents)
		{
			GameObject parent = GameObject.Find(parentName);
			Transform myTransform = parent.transform;

			// Get all relevant objects
			GameObject[] objs = GameObject.FindGameObjectsWithTag(parentName);

			// Get matrizes and materials
			Matrix4x4 worldToLocalMatrix = myTransform.worldToLocalMatrix;
			Material oldMat = parent.GetComponentInChildren<Renderer>().sharedMaterial;

			// Combine all children meshes
			CombineInstance[] combine = new CombineInstance[objs.Length];
			for (int i = 0; i < objs.Length; i++)
			{
				MeshFilter meshF = objs[i].GetComponent<MeshFilter>();
				
				// Reading .mesh gives this filter its own mesh copy, so the sharedMesh read on the
				// next line is that copy, with the same vertices as the original.
				Debug.Log(parentName + " " + objs[i].name + " vertices: " + meshF.mesh.vertices.Length);
				
				combine[i].mesh = meshF.sharedMesh;
				combine[i].transform = worldToLocalMatrix * meshF.transform.localToWorldMatrix;
				meshF.gameObject.SetActive(false);
			}

			// Create new combined mesh
			parent.AddComponent(typeof(MeshFilter));
			myTransform.GetComponent<MeshFilter>().mesh = new Mesh();
			// The merged mesh takes each piece's transform from the CombineInstance, so every
			// piece keeps its place relative to the parent.
			myTransform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

			// Add new combined mesh
			parent.AddComponent(typeof(MeshRenderer));
			Renderer renderer = myTransform.GetComponent<Renderer>();
			renderer.sharedMaterial = oldMat;

			// Restore tag
			parent.tag = parentName;

			// Add collider (only for the base objects)
			parent.AddComponent(typeof(MeshCollider));

			// Some special cases:
			// Add Active_ECL tag to Active_ECL_Barrel objects
			if (parentName == "Active_ECL")
			{
				GameObject[] barrels = GameObject.FindGameObjectsWithTag("Active_ECL_Barrel");
				for (int i = 0; i < barrels.Length; i++)
				{
					// Barrels are retagged only after the Active_ECL search, so they stay separate
					// objects.
					barrels[i].tag = parentName;
				}
			}

			// Remove shadow
			if (NoShadows)
			{
				renderer.shadowCastingMode = ShadowCastingMode.Off;
				renderer.receiveShadows = false;
			}

			// Activate result
			parent.transform.gameObject.SetActive(true);
		}

		Debug.Log("Mesh merging done");
	}
}
