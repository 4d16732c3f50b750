/// <summary>
/// Undefined, the first member, is the default value of an unset GameMode.
/// </summary>
public enum GameMode
{
    Undefined,
    Normal,
    Ninja
}
