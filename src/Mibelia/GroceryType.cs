namespace Mibelia
{
    /// <summary>
    /// Four storage places numbered 0 to 3: Fridge, Freezer, Cabinet and Table.
    /// </summary>
    public enum GroceryType
    {
        Fridge,
        Freezer,
        Cabinet,
        Table
    }
}
