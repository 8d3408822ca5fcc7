namespace AclasLabelScaleDorbevik
{
    /// <summary>
    /// One hot key of a scale's key pages.
    /// </summary>
    public class HotKeyItem
    {
    }
}
