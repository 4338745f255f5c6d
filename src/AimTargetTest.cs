/*
 * Turns a bone toward a target on its local Z axis only, plus a fixed offset.
 */
using UnityEngine;

public class AimTargetTest : MonoBehaviour {

	public Transform _bone;
	public Transform _target;
	public float _offset;

	// Update is called once per frame
	void Update () {

		_bone.LookAt(_target, Vector3.forward);

		// The X angle is folded into Z: z 30, x 10, offset 5 gives 25.
		float z = _bone.transform.localEulerAngles.z - _bone.transform.localEulerAngles.x;
		_bone.transform.localEulerAngles = new Vector3(0, 0, z + _offset);
	}
}
