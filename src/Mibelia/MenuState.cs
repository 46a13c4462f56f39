namespace Mibelia
{
    /// <summary>
    /// Two menu states; with no access modifier the enum is internal, so only this assembly can use
    /// it.
    /// </summary>
    enum MenuState
    {
        Categories,
        Modes
    }
}
