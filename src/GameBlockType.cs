/// <summary>
/// Block digits of a level layout string: a horizontal pair, a vertical pair and the boat.
/// </summary>
public enum GameBlockType
{
    Block_Heng = 2,
    Block_Su = 3,
    Block_boat = 5
}
