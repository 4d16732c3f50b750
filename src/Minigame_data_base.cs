using System.Linq;
using UnityEngine;

/// <summary>
/// What every minigame's data set shares: its topic, how many questions a play asks, and the
/// (shuffled) order the questions are asked in. QuestionIndex is the position in that order.
/// </summary>
[System.Serializable]
public class Minigame_data_base
{
    [System.Serializable]
    public class SavedOrder
    {
        public int[] indexes;
        public int index;
    }

    const string saveKey = "minigameQuestionOrder";

    public uint topicID;
    public int QuestionsToAsk = 5;
    public int[] QuestionIndexes;
    public int QuestionIndex;

    public virtual uint NumberOfQuestions()
    {
        return 0;
    }

    public virtual Texture2D GetTexture(int index)
    {
        return null;
    }

    public virtual void PostProcess()
    {
    }

    /// <summary>
    /// The first shuffleFrom questions keep their place (the tutorial shows question 0); the rest
    /// are shuffled. Play starts again at the first one.
    /// </summary>
    public void CreateQuestionsList(int shuffleFrom)
    {
        int count = (int)NumberOfQuestions();
        int keep = Mathf.Clamp(shuffleFrom, 0, count);
        QuestionIndexes = new int[count];
        for (int n = 0; n < count; n++)
        {
            QuestionIndexes[n] = n;
        }
        QuizQuestionsData.ShuffleArray2(QuestionIndexes.Skip(keep).ToArray()).CopyTo(QuestionIndexes, keep);
        QuestionIndex = 0;
    }

    /// <summary>
    /// The question nForwards places after the current one, wrapping round the order.
    /// </summary>
    public int GetQuestionIndex(int nForwards)
    {
        if (QuestionIndexes == null || QuestionIndexes.Length != NumberOfQuestions())
        {
            CreateQuestionsList(0);
        }
        return QuestionIndexes[(QuestionIndex + nForwards) % QuestionIndexes.Length];
    }

    public void AdvanceToNextQuestion()
    {
        QuestionIndex++;
        if (QuestionIndexes == null || QuestionIndex >= QuestionIndexes.Length)
        {
            QuestionIndex = 0;
        }
    }

    /// <summary>
    /// Keeps the player's question order and position, so the next play goes on from there.
    /// </summary>
    public void Save()
    {
        playerPrefsLoadSave.Save(saveKey, new SavedOrder { indexes = QuestionIndexes, index = QuestionIndex });
    }

    /// <summary>
    /// Takes back the saved order when it still fits this data set.
    /// </summary>
    public bool LoadSave()
    {
        SavedOrder saved = playerPrefsLoadSave.Load<SavedOrder>(saveKey, false);
        if (saved == null || saved.indexes == null || saved.indexes.Length != NumberOfQuestions())
        {
            return false;
        }
        QuestionIndexes = saved.indexes;
        QuestionIndex = (saved.index >= 0 && saved.index < saved.indexes.Length) ? saved.index : 0;
        return true;
    }

    public void Delete_Save()
    {
        playerPrefsLoadSave.DeleteKey(saveKey);
    }

    /// <summary>
    /// A data set without questions has nothing to play.
    /// </summary>
    public bool PlayerNotAllowedToPlayMinigame()
    {
        return NumberOfQuestions() == 0;
    }
}
