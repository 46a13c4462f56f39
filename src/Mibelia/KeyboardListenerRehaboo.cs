/*
 * Declares an empty MonoBehaviour with no fields, messages or behavior of its own.
 */
using TMPro;
using UnityEngine;

namespace Mibelia
{
    class KeyboardListenerRehaboo : MonoBehaviour
    {
    }
}
