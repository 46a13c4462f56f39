/*
 * Holds a camera reference for throw visualization and an entry point that takes a list of
 * recorded throws.
 */
namespace Mibelia
{
    using System.Collections.Generic;
    using UnityEngine;

    public class DiscGolfThrowsVisualization : MonoBehaviour
    {
        public GameObject camThrowsVisualization;

        public void VisualizeThrows(List<ThrowData> throws)
        {

        }
    }
}
