/// <summary>
/// Every course app is built with its product code as both its folder and its executable name.
/// </summary>
public static class BuildInfoHelper
{
    public static BuildInfo FindFromType(APPTYPE type, string productCode)
    {
        return new BuildInfo { productCodeCode = productCode, productName = productCode };
    }
}
