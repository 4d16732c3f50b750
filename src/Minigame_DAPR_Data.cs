/*
 * Question data for the DAPR minigame, held as both a flat question array and a MultiQuestions
 * set. The count prefers multiQuestions whenever it has entries, and textures also come from it.
 * GetQuestion prepares the index list on first use, and PostProcess wraps the multi-question
 * post-processing between activating and deactivating the minigame panel.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class Minigame_DAPR_Data : Minigame_data_base
{
    public MinigameQuestionDAPR[]	questions = new MinigameQuestionDAPR[0];
    public MultiQuestions multiQuestions = new MultiQuestions();

    public Minigame_DAPR_Data()
    {
    }

    public override uint NumberOfQuestions()
    {
        // Example: 4 multi questions and 10 array questions report 4, while an empty
        // multiQuestions list falls back to 10.
        if((multiQuestions != null) && (multiQuestions.questions.Count > 0))
        {
            return (uint)multiQuestions.questions.Count;
        }

        return (uint)questions.Length;
    }

    public MinigameQuestionDAPR GetQuestion()
    {
        if(QuestionIndexes == null)
        {
            // Runs only while QuestionIndexes is still null, ahead of the lookup below.
            CreateQuestionsList(0);
        }

        if(questions.Length > 0)
        {
            return questions[QuestionIndexes[QuestionIndex]];
        }

        return null;
    }

    public override Texture2D GetTexture(int index)
    {
        return multiQuestions.GetTexture(index);
    }

    public override void PostProcess()
    {
        // The minigame panel is active only for the duration of multiQuestions.PostProcess and is
        // switched off again afterwards.
        GeneralData.Instance.panelMinigame.SetActive(true);
        if(multiQuestions != null)
        {
            multiQuestions.PostProcess();
        }
        GeneralData.Instance.panelMinigame.SetActive(false);
    }
}
