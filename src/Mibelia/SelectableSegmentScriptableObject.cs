/*
 * Defines a ScriptableObject asset describing a selectable segment by its name, the names of its
 * prefabs and a preview image.
 */
using UnityEngine;

namespace Mibelia
{
    [CreateAssetMenu(fileName = "SegmentData", menuName = "ScriptableObjects/SelectableSegment", order = 1)]
    public class SelectableSegmentScriptableObject : ScriptableObject
    {
        public string segmentName;
        public string[] prefabNames;
        public Sprite previewImage;
    }
}
