namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Two tweak modes: Basic is 0 and the default, Complex is 1.
    /// </summary>
    public enum TweakMode34
    {
        Basic,
        Complex
    }
}
