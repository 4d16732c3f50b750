using System.Collections.Generic;
using UnityEngine;

namespace UV
{
    /// <summary>
    /// One course's set-up: its mnemonic and data version, the bundled question and translation
    /// files, and its colours and art (a course asset). A clear headerColor keeps the header's own
    /// colour.
    /// </summary>
    public class CourseData : Object
    {
        [System.Serializable]
        public class Style
        {
            public Color backgroundColor = Color.white;
        }

        public string CourseMnemonic;
        /// <summary>
        /// A change wipes the saved player data on the next start.
        /// </summary>
        public int internalVersionNumber;
        public int scoreVersion;

        public TextAsset json;
        public TextAsset minigameJson;
        public List<TextAsset> translations = new List<TextAsset>();

        public Style style = new Style();
        public Color headerColor = Color.clear;
        public Color videoTitleColor = Color.white;
        public Color videoPanelColor = Color.black;
        public Color videoSubtitleUnderlay = Color.black;
        public float videoAspectMin = 1f;
        public float videoAspectMax = 4f;

        public Sprite timerIcon;
        public Sprite backgroundImage;
        public Sprite titleLogo;
    }
}
