/// <summary>
/// Called when an effect (such as an answer button's result) has finished.
/// </summary>
public delegate void FunctionFinished();
