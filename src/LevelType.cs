/// <summary>
/// Tile digits of a level layout string, as the level list's small board draws them.
/// </summary>
public enum LevelType
{
    TileHeng = 2,
    TileSu = 3,
    TileBoat = 5
}
