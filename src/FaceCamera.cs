/*
 * Each frame turns the object so its back, local -Z, faces the main camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	private GameObject myCamera;
	void Start () {
		myCamera = Utility.GetMainCamera();
	}
	
	void Update () {
        transform.LookAt(myCamera.transform);
        transform.Rotate(0, 180, 0);
	}
}
