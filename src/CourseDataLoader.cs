using UnityEngine;

/// <summary>
/// Holds the course set-up in the scene (tag "CourseData"): the course data asset, the lowest
/// app version the course data needs and the app's store page id.
/// </summary>
public class CourseDataLoader : MonoBehaviour
{
    public UV.CourseData courseData;
    public string min_app_version = "0.0.0";
    public string appPage = string.Empty;
}
