/// <summary>
/// The stats on a terrain card that can be hovered for an explanation; STAT_NONE is no stat.
/// Defense and movement come first, since only they are shown for terrain that can't be owned.
/// </summary>
public class StatIndexes
{
    public const int STAT_NONE = -1;
    public const int STAT_DEFENSE = 0;
    public const int STAT_MOVEMENT = 1;
    public const int STAT_RESISTANCE = 2;
    public const int STAT_INCOME = 3;
}

/// <summary>
/// Indexes into a player's team colours (Player.PlayerColor).
/// </summary>
public class ColorIndexes
{
    public const int TEAM_COLOR_2 = 1;
}
