/*
 * Lays out a horizontal score bar every frame: up to three player markers (previous, me, next), a
 * round block, and four coloured bands between fixed score thresholds. Scores are normalized
 * values mapped to world x between the wStart and wEnd markers. Update picks the visible span from
 * the markers' scores, and Rescale maps any score into that span. A negative marker score hides
 * that marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBar : MonoBehaviour
{
        public GameObject   wStart;
        public GameObject   wEnd;
        public GameObject   red;
        public GameObject   bronze;
        public GameObject   silver;
        public GameObject   gold;
        public GameObject   end;

        public ScoreBarIcon    previous;
        public ScoreBarIcon    me;
        public ScoreBarIcon    next;
        public Image        roundBack;
        public Image        roundFront;

        /// <summary>
        /// Normalized marker scores; a negative value hides the marker and leaves it out of the
        /// span.
        /// </summary>
        public float        scoreNormalizedPrevious = 0.1f;
        public float        scoreNormalizedMe       = 0.75f;
        public float        scoreNormalizedNext     = 0.95f;
        /// <summary>
        /// Thresholds where the red band ends and bronze, silver and gold begin; gold ends at 1.
        /// </summary>
        public float        scoreFail               = 0.7f;
        public float        scoreBronze             = 0.8f;
        public float        scoreSilver             = 0.9f;
        /// <summary>
        /// Round block width as a share of width; the front part is roundScoreNormalized of the
        /// back.
        /// </summary>
        public float        roundNormalized         = 0.125f;
        public float        roundScoreNormalized    = 0.5f;
    
	public float width = 600;
    private int recalcCount = 0;
    public float left;
    public float right;
    public float positionWidth;

    private float range;
    private float low;

    private float high = 1f;
    /// <summary>
    /// Span divisor: scores from low to high fill 1/rangeMax of the bar, centred, leaving a margin
    /// on each side.
    /// </summary>
    public float rangeMax = 1.1f;

    public class ScoreBarElement
    {
        public GameObject go;
    }

    public bool recalculate
    {
        set
        {
            recalcCount = 4;
        }
    }

	// Use this for initialization
	void Start () 
    {
        

    }

    private void GetPositionWidth()
    {
        left = wStart.transform.position.x;    
        right = wEnd.transform.position.x;
        positionWidth = (right - left);
    }

    /// <summary>
    /// Maps value to a centred offset: 0 at the middle of the span and plus or minus 0.5/rangeMax
    /// at its ends. It depends on range as last set by Update.
    /// </summary>
    public float RangeMax(float value, float baseValue)
    {
        float ratio = value - baseValue;
        ratio   /= range;
        ratio   -= 0.5f;
        ratio   /= rangeMax;

        return ratio;
    }

    /// <summary>
    /// Turns the centred offset into a distance from the left edge, scalar times (ratio + 0.5).
    /// </summary>
    public float Scale(float ratio, float scalar)
    {
        ratio   *= scalar;
        ratio   += scalar * 0.5f;

        return ratio;
    }
    /// <summary>
    /// Scale gives an offset along the span, so the start marker's world x is added to it.
    /// </summary>
    public float Rescale(float score, float scalar, float baseValue)
    {
        float newScore = RangeMax(score, baseValue);

        return left + Scale(newScore, scalar);
    }
    /// <summary>
    /// Uses the span's low from the last Update as the base. Defaults of previous 0.1, me 0.75 and
    /// next 0.95 give low 0.1 and range 0.85; me maps to (0.65/0.85 - 0.5)/1.1 + 0.5, about 0.741
    /// of positionWidth past left.
    /// </summary>
    public float Rescale(float score, float scalar)
    {
        float newScore = RangeMax(score, low);

        return left + Scale(newScore, scalar);
    }
	
    // Update is called once per frame
    private void Update ()
    {
        // End positions are reread every frame, so the bar follows any movement of the wStart and
        // wEnd markers.
        GetPositionWidth();

        recalcCount--;

        range = 0;
        low = 0;
        high = 1f;

        previous.gameObject.SetActive(false);
        me.gameObject.SetActive(false);
        next.gameObject.SetActive(false);

        // high is next's score, otherwise me's; low is previous's score, otherwise me's.
        if (scoreNormalizedNext >= 0f)
        {
            high = scoreNormalizedNext;
            if (scoreNormalizedPrevious >= 0f)
            {
                low = scoreNormalizedPrevious;
            }
            else
            {
                low = scoreNormalizedMe;
            }
        }
        else
        {
            high = scoreNormalizedMe;
            if (scoreNormalizedPrevious >= 0f)
            {
                low = scoreNormalizedPrevious;
            }
            else
            {
                low = scoreNormalizedMe;
            }
        }

        range = high - low;
        // A zero span, as when only me is shown, falls back to 0 to 1 so the divisions stay
        // finite.
        if (range == 0)
        {
            low = 0;
            range = 1;
        }

        if (roundBack && roundFront)
        {
            Vector2 newWidth    = roundBack.gameObject.GetComponent<RectTransform>().sizeDelta;

            // With the defaults, 600 * 0.125 = 75, divided by 0.85 * 1.1, gives about 80.2 for the
            // back and 40.1 for the front. The block is centred on me's position.
            newWidth.x  = width * roundNormalized;
            newWidth.x  /= (range * rangeMax);
            roundBack.gameObject.GetComponent<RectTransform>().sizeDelta = newWidth;

            newWidth.x  *= roundScoreNormalized;

            roundFront.gameObject.GetComponent<RectTransform>().sizeDelta = newWidth;

            
            Vector3 newPosition = roundBack.transform.position;
            newPosition.x =  Rescale (scoreNormalizedMe, positionWidth);
            roundBack.transform.position = newPosition;
        }

        // Each marker is drawn only when its score is non-negative; the rest stay hidden by the
        // reset above.
        if (scoreNormalizedPrevious >= 0f)
        {
            previous.gameObject.SetActive(true);

            Vector3 newPosition = previous.transform.position;
            newPosition.x =  Rescale (scoreNormalizedPrevious, positionWidth);
			
            previous.Draw(newPosition);
        }

        if (scoreNormalizedMe >= 0f)
        {
            me.gameObject.SetActive(true);

            Vector3 newPosition = me.transform.position;
            newPosition.x = Rescale (scoreNormalizedMe, positionWidth);

			me.Draw(newPosition);
        }

        if (scoreNormalizedNext >= 0f)
        {
            next.gameObject.SetActive(true);

            Vector3 newPosition = next.transform.position;
            newPosition.x =  Rescale (scoreNormalizedNext, positionWidth);

			next.Draw(newPosition);
        }

        Vector2 pos = red.gameObject.GetComponent<RectTransform>().sizeDelta;

        {
            // Band markers all take red's y and z. Each band starts at its threshold, and its x
            // scale is set to the local-space distance to the next marker, so each scale is
            // computed only after that next marker moves. Red starts at score 0, with low as the
            // base, like the player markers.
            Vector3 newPosition = red.transform.position;
            newPosition.x =  Rescale (0, positionWidth, low);
            red.transform.position = newPosition;

            newPosition.x =  Rescale (scoreFail, positionWidth, low);
            bronze.transform.position = newPosition;

            Vector3 posA = transform.InverseTransformPoint(red.transform.position);
            Vector3 posB = transform.InverseTransformPoint(bronze.transform.position);

            Vector3 scale = red.transform.localScale;
            scale.x = posB.x - posA.x;
            red.transform.localScale = scale;

            newPosition.x =  Rescale (scoreBronze, positionWidth, low);
            silver.transform.position = newPosition;


            posA = transform.InverseTransformPoint(bronze.transform.position);
            posB = transform.InverseTransformPoint(silver.transform.position);

            // Bronze copies its y and z scale from red, and silver copies them from gold.
            scale = red.transform.localScale;
            scale.x = posB.x - posA.x;
            bronze.transform.localScale = scale;

            newPosition.x =  Rescale (scoreSilver, positionWidth, low);
            gold.transform.position = newPosition;

            posA = transform.InverseTransformPoint(silver.transform.position);
            posB = transform.InverseTransformPoint(gold.transform.position);

            scale = gold.transform.localScale;
            scale.x = posB.x - posA.x;
            silver.transform.localScale = scale;

            newPosition.x =  Rescale (1f, positionWidth, low);
            end.transform.position = newPosition;

            posA = transform.InverseTransformPoint(gold.transform.position);
            posB = transform.InverseTransformPoint(end.transform.position);

            scale = gold.transform.localScale;
            scale.x = posB.x - posA.x;
            gold.transform.localScale = scale;
        }
	}

    void OnEnable()
    {
        recalculate = true;
    }

    void OnRectTransformDimensionsChange()
    {
        recalculate = true;
    }
}
