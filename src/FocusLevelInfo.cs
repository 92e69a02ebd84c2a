/// <summary>
/// A level id paired with a locked or unlocked focus kind.
/// </summary>
public class FocusLevelInfo
{
    public enum Type
    {
        Locked,
        Unlocked
    }

    public int  levelId;
    public Type type;

    public FocusLevelInfo(int aLevelId, Type aType)
    {
        levelId = aLevelId;
        type = aType;
    }
}
