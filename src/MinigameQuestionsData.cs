/// <summary>
/// Question order of the course's minigame (GameDataJSON_Data.data.minigame) for the minigame
/// panels.
/// </summary>
public class MinigameQuestionsData
{
    public static MinigameQuestionsData Instance { get; } = new MinigameQuestionsData();

    static Minigame_data_base Minigame
    {
        get { return GameDataJSON_Data.data == null ? null : GameDataJSON_Data.data.minigame; }
    }

    /// <summary>
    /// After the saved data has loaded: the player's saved order, else a new shuffled one.
    /// </summary>
    public void CreateQuestionsList()
    {
        if (Minigame != null && !Minigame.LoadSave())
        {
            Minigame.CreateQuestionsList(1);
        }
    }

    /// <summary>
    /// The minigame questions come with the question data, so there is no stage left to load.
    /// </summary>
    public bool LoadMinigameQuestions_NextStage()
    {
        return true;
    }

    public uint GetQuestionCount()
    {
        return Minigame == null ? 0 : Minigame.NumberOfQuestions();
    }

    public void AdvanceToNextQuestion()
    {
        if (Minigame != null)
        {
            Minigame.AdvanceToNextQuestion();
        }
    }
}
