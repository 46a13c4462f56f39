/*
 * Loads a fixed list of animal icon sprites from Resources once, in Awake, and serves them by name
 * through a single static instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class SpriteCache : MonoBehaviour
    {
        public static SpriteCache instance;

        readonly string iconFolder = "AnimalIcons/Animals_png_large";

        string[] iconNames;
        Dictionary<string, Sprite> loadedIcons;

        void Awake()
        {
            // A second instance removes only this component, not its GameObject, and skips
            // loading.
            if (instance == null)
                instance = this;
            else
            {
                Destroy(this);
                return;
            }

            LoadIcons();
        }

        void LoadIcons()
        {
            iconNames = new string[] { "Duck", "Falcon", "Hummingbird", "Sheep", "Pig", "Horse", "Dog", "Cat", "Clown Fish", "Octopus", "Dolphin", "Whale", "Bear", "Rabbit", "Deer", "Giraffe", "Leopard", "Panda", "Wolf", "Kangaroo", "Frog", "Lion", "Rhinoceros", "Elephant", "Butterfly" };

            loadedIcons = new Dictionary<string, Sprite>();

            foreach (string iconName in iconNames)
            {
                // Resources.Load returns null for a missing file, so that name is still stored and
                // GetIcon returns null for it. The names are distinct, so Add never meets a
                // duplicate key.
                loadedIcons.Add(iconName, Resources.Load<Sprite>(iconFolder + "/" + iconName));
            }
        }

        public string[] GetIconNames()
        {
            return iconNames;
        }

        public Sprite GetIcon(string iconName)
        {
            // Null names, empty names, unknown names and lookups made before Awake all return null
            // instead of throwing.
            if (iconName == null || iconName.Length == 0)
                return null;

            else if (loadedIcons != null && loadedIcons.ContainsKey(iconName))
            {
                return loadedIcons[iconName];
            }
            else
                return null;
        }
    }
}
