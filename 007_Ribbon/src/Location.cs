namespace Ribbon
{
    /// <summary>
    /// Position of a ribbon button inside its group (type of ButtonLocation; nothing sets it yet, so it stays None).
    /// </summary>
    public enum Location
    {
        None
    }
}
