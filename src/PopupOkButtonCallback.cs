/// <summary>
/// Called when the OK button of a QG_PopupDialog is pressed.
/// </summary>
public delegate void PopupOkButtonCallback();
