/// <summary>
/// Where a course app is installed: the folder (product code) and the executable's name.
/// </summary>
public class BuildInfo
{
    public string productCodeCode;
    public string productName;
}
