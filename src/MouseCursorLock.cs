/*
 * Applies cursor visibility and lock mode from the serialized settings, once at Start if
 * applyOnStart is set, or whenever Apply is called.
 */
using UnityEngine;

public class MouseCursorLock : MonoBehaviour
{
	[SerializeField]
	[Tooltip("If true will hide mouse cursor")]
	private bool hideCursor = true;
	
	[SerializeField]
	[Tooltip("If true it apply cursor settings on start")]
	private bool applyOnStart = true;
	
	[SerializeField]
	[Tooltip("Defines the Cursor Lock Mode to apply")]
	private CursorLockMode cursorLockMode;

	void Start()
	{
		if (applyOnStart)
			Apply();
	}

	public void Apply()
	{
		Cursor.visible = !hideCursor;
		Cursor.lockState = cursorLockMode;
	}
}
