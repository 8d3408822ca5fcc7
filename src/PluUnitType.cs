namespace DorbevikLabelScale
{
    /// <summary>
    /// Unit of sale of a PLU, kept as its int code; 2 is the scale's count unit, whose log rows
    /// go into QTY.
    /// </summary>
    public enum PluUnitType
    {
        EACH = 2
    }
}
