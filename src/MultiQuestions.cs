using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MultiQuestions
{
    public List<MultiQuestion> questions = new List<MultiQuestion>();

    public Texture2D GetTexture(int index)
    {
        if (index < 0 || index >= questions.Count)
            return null;
        return questions[index].texture;
    }

    /// <summary>
    /// Gives each question with an image a texture of that name (art is not shipped with the
    /// data, so it is a blank placeholder).
    /// </summary>
    public void PostProcess()
    {
        foreach (MultiQuestion question in questions)
        {
            if (question.texture == null && !string.IsNullOrEmpty(question.image))
            {
                question.texture = new Texture2D(2, 2);
                question.texture.name = question.image;
            }
        }
    }
}
