/*
 * Abstract base class for each minigame scene's manager; the loader finds it after loading and
 * drives it through these hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public abstract class MinigameManager : MonoBehaviour
    {
        public List<AudioClip> voiceClips;

        /// <summary>
        /// The endAction is the loader's EndMinigame; exercise is passed only in prescribed mode.
        /// </summary>
        public virtual void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null) { }
        public virtual void MinigameEnd(int points) { }
        public virtual void MinigameUnload() { }
    }
}
