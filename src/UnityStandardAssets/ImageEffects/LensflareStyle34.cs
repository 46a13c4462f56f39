namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Three lens flare styles with default numbering: Ghosting 0, Anamorphic 1, Combined 2.
    /// </summary>
    public enum LensflareStyle34
    {
        Ghosting,
        Anamorphic,
        Combined
    }
}
