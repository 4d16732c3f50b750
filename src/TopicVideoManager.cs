/*
 * Keeps a single persistent holder of topic animation objects and their audio track across scene
 * loads. Awake destroys any later copy, hides every animation and finds the audio source. Other
 * code reaches it through Instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TopicVideoManager : MonoBehaviour
{
    public AudioSource audioTrack { get; set; }

    public static TopicVideoManager Instance {get;private set;}

    public TopicAnimation[] topicAnimations = new TopicAnimation[8];

    int DEBUG_videoTopicIndex = 0;
    public TopicAnimation DEBUG_GetNextTopic()
    {
        // Advances before reading, so the first call returns index 1; it wraps to 0 at the end of
        // the array.
        DEBUG_videoTopicIndex += 1;

        if (DEBUG_videoTopicIndex >= topicAnimations.Length)
        {
            DEBUG_videoTopicIndex = 0;
        }

        return topicAnimations[DEBUG_videoTopicIndex];
    }

    [System.Serializable]
    public class TopicAnimation
    {
        public GameObject go;
        public float startTime;
        public float endTime;
    }


    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        foreach(TopicAnimation anim in topicAnimations)
        {
            if (anim.go != null)
            {
                anim.go.SetActive(false);
            }
        }
        // Taken from this object or its children; isPlaying reads it.
        audioTrack = gameObject.GetComponentInChildren<AudioSource>();
    }

    public void DeactivateAllVideos()
    {
        foreach(TopicAnimation anim in topicAnimations)
        {
            if (anim.go != null)
            {
                anim.go.SetActive(false);
            }
        }
    }

    public bool isPlaying()
    {
        // Reads the singleton's track, not this component's.
        return Instance.audioTrack.isPlaying;
    }
}
