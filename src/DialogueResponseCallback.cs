/// <summary>
/// Answer of a dialogue: true for the positive button (e.g. retry), false otherwise.
/// </summary>
public delegate void DialogueResponseCallback(bool response);
