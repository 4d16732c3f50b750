/*
 * Fills the intro panel on start: the course's title logo replaces the image sprite when the
 * course data, the image and the logo all exist, and the text gets the translated intro string.
 */
using UnityEngine;
using UnityEngine.UI;
using UV;
using TMPro;

public class MinigameIntro : PlaceholderPanel {
  public Image titleLogo;
  public TextMeshProUGUI text;

  void Start() {
    CourseData courseData = GeneralData.Instance.courseDataLoader.courseData;
    if (courseData && titleLogo && courseData.titleLogo) {
      titleLogo.sprite = courseData.titleLogo;
    }
    if(text) {
      text.text = translate.instance.ConvertString("Minigame Intro Text");
    }
  }
}
