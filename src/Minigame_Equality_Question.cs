/*
 * One serialized post for the moderation game, plus the list that holds them. CorrectResult
 * decides whether Ignore (0) or Accept (nonzero) is right, and SocialMediaType picks the panel
 * prefab and timestamp style. GetQuestion reads through the inherited GetQuestionIndex with an
 * optional forward offset.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Minigame_Equality_Question
{
    public uint	uniqueID;
    public int		OffensiveLevel;
    public string	Name;
    public string	Avatar;
    public string	messageText;
    public string	messageImage;
    public int		CorrectResult;
    public string	Explanation;
    public int		SocialMediaType;
}

[System.Serializable]
public class Minigame_Equality_Data : Minigame_data_base
{
	public List<Minigame_Equality_Question> questions = new List<Minigame_Equality_Question>();

    public Minigame_Equality_Data()
    {
    }

    public override uint NumberOfQuestions()
    {
        return (uint)questions.Count;
    }

    public Minigame_Equality_Question GetQuestion(int nForwards = 0)
    {
        return questions[GetQuestionIndex(nForwards)];
    }
}
