namespace WindowTop.UI.Features.AutoMove
{
    /// <summary>
    /// The screen side an auto-moved window is placed and moved towards. None, the default, puts
    /// a new anchor at the middle of its window and favours no side when moving.
    /// </summary>
    public enum PreferredLocation
    {
        None,
        Left,
        Right
    }
}
