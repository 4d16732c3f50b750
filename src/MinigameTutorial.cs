/*
 * Steps the player through a list of tutorial elements, revealing each after half a second and
 * moving on with NextElement. When the last is done, it records tutorialDone in player prefs and
 * hands control to the parent Minigame_AML. Enabling restarts the sequence, or switches the
 * tutorial straight off in sales builds or once the tutorial is done, unless forceTutorial is set.
 * The input gobbler is shown only while the tutorial stays on.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinigameTutorial : MonoBehaviour
{
  public List<Tutorial> elements = new List<Tutorial>();
  int elementIndex = 0;
  float timer = 0;

  public GameObject InputGobbler_Tutorial;

  private void OnEnable() {
    var bTut = true;
    elementIndex = 0;
    timer = 0;
    for(int i = 0; i < elements.Count; i++) {
      elements[i].gameObject.SetActive(false);
    }
    if (GeneralData.SalesVersion || GeneralData.SalesVersion_Login) {
      bTut = false;
      gameObject.SetActive(false);
    } else if (!(GeneralData.SalesVersion) && playerPrefsLoadSave.HasKey("tutorialDone") && !(Minigame_AML.instance.forceTutorial)) {
      bTut = false;
      gameObject.SetActive(false);
    }
    if (InputGobbler_Tutorial && bTut) {
      InputGobbler_Tutorial.SetActive(true);
    }
  }
  
  private void OnDisable() {
    if (InputGobbler_Tutorial) {
      InputGobbler_Tutorial.SetActive(false);
    }
  }

  // Start is called before the first frame update
  void Start()
    {
    GameDataJSON_Data.data.minigame.QuestionIndex = 0;
    Minigame_AML.instance.SetupQuestionData();
    }

  // Update is called once per frame
  void Update() {
    // Only the current element is timed; the timer runs while it is hidden, so it appears 0.5 s
    // later.
    if(elementIndex < elements.Count && !elements[elementIndex].gameObject.activeSelf) {
      timer += Time.deltaTime;
      if(timer >= 0.5f) {
        timer = 0;
        elements[elementIndex].gameObject.SetActive(true);
      }
    }
    }

  public void NextElement()
  {
    elements[elementIndex].SetButton();
    elements[elementIndex].gameObject.SetActive(false);
    elementIndex++;

    if (elementIndex >= elements.Count)
    {
      playerPrefsLoadSave.SetInt("tutorialDone", 1);
      for (int i = 0; i < elements.Count; i++)
      {
        elements[i].ClearButton();
      }

      // Finishing the last element advances the parent's questions before this object hides
      // itself.
      Minigame_AML aml = gameObject.GetComponentInParent<Minigame_AML>();
      aml.AdvanceQuestions();

      gameObject.SetActive(false);
    }
  }
}
