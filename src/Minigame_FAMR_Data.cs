/*
 * Holds FAMR questions, but reports a fixed count of 1 whatever the array holds.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class Minigame_FAMR_Data : Minigame_data_base {

    public MinigameQuestion_AML[] questions = new MinigameQuestion_AML[0];

    public Minigame_FAMR_Data() {
    }

    public override uint NumberOfQuestions()
    {
        return 1;
    }
}
