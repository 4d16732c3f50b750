/*
 * Holds the question data for the minigame: each question has a person, request, correct result
 * and explanation, plus tabs whose Select flag says whether accept is the right mark.
 */
using System;
using UnityEngine;

[Serializable]
public class TabInfo
{
	public string Title;

	public string Icon;

	public string Text;

	public bool Select;
}

[Serializable]
public class MinigameQuestion_AML
{
	public string QuestionId;

	public string Name;

	public string Occupation;

	public string AsksFor;

	public string Character;

	public string CorrectResult;

	public string Explanation;

	public TabInfo[] Tabs = new TabInfo[0];
}

[Serializable]
public class Minigame_AML_Data : Minigame_data_base
{
	public MinigameQuestion_AML[] questions = new MinigameQuestion_AML[0];

	public override uint NumberOfQuestions()
	{
		return (uint)questions.Length;
	}

	public MinigameQuestion_AML GetQuestion()
	{
		// The index list is rebuilt when missing or out of step with the question count; an empty
		// question array gives null.
		if (QuestionIndexes == null || QuestionIndexes.Length != questions.Length)
		{
			CreateQuestionsList(1);
		}
		if (questions.Length == 0)
		{
			return null;
		}
		return questions[QuestionIndexes[QuestionIndex]];
	}
}
