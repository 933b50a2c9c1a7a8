/*
 * Sets the attached UILabel to a fixed Google Play authorization notice.
 */
using UnityEngine;

public class LoginLockLabel : MonoBehaviour
{
	void Awake() {
		GetComponent<UILabel>().text = "Google Play autorization needed";
	}
}
