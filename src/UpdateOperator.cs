/// <summary>
/// Where the hub finds course files to download: the download URL from the hub's course list,
/// else the server's files folder.
/// </summary>
public class UpdateOperator : EMSingleton<UpdateOperator>
{
    /// <summary>
    /// Always ends with '/', so a relative file path can be appended.
    /// </summary>
    public string getServerFilesURL()
    {
        HUB_CourseList courses = GeneralData.HubCourseData;
        if (courses != null && !string.IsNullOrEmpty(courses.hub_download_url))
        {
            return courses.hub_download_url.TrimEnd('/') + "/";
        }
        return GeneralData.URL_HEADER + "/files/";
    }
}
