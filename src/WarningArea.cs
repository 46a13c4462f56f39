/*
 * Declares a component with no members. Its only use is being present on an object.
 */
using UnityEngine;

public class WarningArea : MonoBehaviour {
}
