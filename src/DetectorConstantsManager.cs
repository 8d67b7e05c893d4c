/*
 * Holds a 56-entry array of Cdc sense-wire radii that can be set in the Inspector.
 */
using UnityEngine;

public class DetectorConstantsManager : MonoBehaviour {
	
	public float[] CdcSensewireRadii = new float[56];
}
