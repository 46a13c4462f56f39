namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Three-way HDR bloom setting; Auto, with value 0, is the default.
    /// </summary>
    public enum HDRBloomMode
    {
        Auto,
        On,
        Off
    }
}
