using UnityEngine;

/// <summary>
/// Holds the grid tag and name of a drawn block so neighbouring blocks can look each other up.
/// </summary>
public class GameBlock : MonoBehaviour
{
    private int gameBlockTag;
    private string gameBlockName;

    // Use this for initialization
    public void SetGameType(int blockTag, string Name)
    {
        gameBlockTag = blockTag;
        gameBlockName = Name;
    }

    public int GetBlockTag()
    {
        return gameBlockTag;
    }

    public string GetBlockName()
    {
        return gameBlockName;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
