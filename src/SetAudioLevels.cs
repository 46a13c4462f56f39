using UnityEngine;
using UnityEngine.Audio;

public class SetAudioLevels : MonoBehaviour
{
    /// <summary>
    /// Names passed to SetFloat must match the mixer's exposed parameters; values pass through
    /// unchanged.
    /// </summary>
    public AudioMixer mainMixer; //reference to audio mixer

    public void SetMusicLevel(float musicLvl) //function to set music volume
    {
        mainMixer.SetFloat("musicVol", musicLvl);
    }

    public void SetSfxLevel(float sfxLevel) //function to set sound effects volume
    {
        mainMixer.SetFloat("sfxVol", sfxLevel);
    }

}
