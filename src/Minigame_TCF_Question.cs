using System;

[Serializable]
public class Minigame_TCF_Question
{
    public uint uniqueID;

    public string mainText;
    public string additionalText;
    /// <summary>
    /// The TCF round reads 0 as Ignore and 1 as Accept.
    /// </summary>
    public int CorrectResult; //this is the index of the correct answer in the choices.
    public string Explanation;
    public int SocialMediaType;

    public Minigame_TCF_Question()
    {

    }
}
