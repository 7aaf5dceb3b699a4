/// <summary>
/// The in-game items.
/// </summary>
public enum GameItemType
{
    Magnet,
    Vortex,
    TimeBonus,
    PointBonus,
    BlueStaff,
}

/// <summary>
/// Whether an item can be used now, or why not.
/// </summary>
public enum GameItemState
{
    Ok,
    Cant,
    ZeroCount,
    OneTimeUsed,
    StageCleared,
    NoBlueWalls,
}

/// <summary>
/// OneTime items act once and end at once; a FixedLength item runs for a while (one at a time).
/// </summary>
public enum GameItemDurationType
{
    OneTime,
    FixedLength,
}
