using System.Collections.Generic;

/// <summary>
/// The reply of GET /nudges/questions/version: the nudge question sets open to this player, in
/// the order the help list shows them.
/// </summary>
[System.Serializable]
public class NudgesVersions
{
    public List<NudgesVersion> nudges_versions = new List<NudgesVersion>();
}
