namespace Ribbon
{
    /// <summary>
    /// Position of a ribbon button inside its group; the theme rounds the outer corners accordingly.
    /// </summary>
    public enum Location
    {
        None,
        Left,
        Middle,
        Right
    }
}
