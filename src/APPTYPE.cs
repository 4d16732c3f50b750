/// <summary>
/// Kind of app the hub launches; the value indexes the card's sprite arrays.
/// </summary>
public enum APPTYPE
{
    CORE,
    NUDGE,
    PRIMER,
    PULSE_SURVEY,
    OTHER
}
