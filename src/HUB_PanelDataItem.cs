/// <summary>
/// Describes one catalogue course: product code for finding its build, lookup mnemonic, type for
/// filtering, card title and description, folder and extra launch arguments. A null or empty folder
/// falls back to the mnemonic; parameters are stored unchanged.
/// </summary>
public class HUB_PanelDataItem
{
    public string productCodeCode;
    public string mnemonic;
    public APPTYPE type;
    public string courseText;
    public string courseExplanation;
    public string folder;
    public string commandLineParameters;

    public HUB_PanelDataItem(string productCodeCode,string mnemonic, APPTYPE type, string courseText, string courseExplanation, string folder = "", string parameters = "")
    {
        this.productCodeCode = productCodeCode;
        this.mnemonic = mnemonic;
        this.type = type;
        this.courseText = courseText;
        this.courseExplanation = courseExplanation;
        if (folder != null && folder != string.Empty)
        {
            this.folder = folder;
        }
        else
        {
            this.folder = mnemonic;
        }
        commandLineParameters = parameters;
    }
}
