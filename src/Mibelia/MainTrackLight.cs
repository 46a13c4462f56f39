/*
 * Empty component with no fields or behaviour.
 */
using UnityEngine;

namespace Mibelia
{
public class MainTrackLight : MonoBehaviour {
}
}
