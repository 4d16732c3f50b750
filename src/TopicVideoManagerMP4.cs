/*
 * Keeps one surviving instance that copies each quiz topic's server media (streamed video parts
 * and subtitle files) into Application.persistentDataPath and tracks a download state for each
 * topic. InitialiseDataFromQuizData compares the saved TopicAnimations record with
 * GameDataJSON_Data's topics, deletes stale files and assigns local file names. DownloadVideos
 * then starts DownloadVideosAsync, which walks the topics through DownloadVideoAsync and
 * DownloadVideoPartAsync and repeats whole passes until a verification pass succeeds. BestHTTP
 * callbacks write the files and move the shared DownloadState fields, which the coroutines poll
 * every 0.1 seconds. The record is loaded by LoadVideoData and saved by SaveVideoData, and
 * progress totals come from CalcDownloadedAmounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.IO;
using BestHTTP;

public class TopicVideoManagerMP4 : MonoBehaviour
{

    /// <summary>
    /// One record per topic, saved inside TopicAnimations. After InitialiseDataFromQuizData,
    /// localMedia[i], localFilenames[i], localFilenamesSubtitles[i] and progress[i] describe the
    /// same part. The two state fields drive every download loop, and Downloaded and FileNotFound
    /// both mean there is nothing more to fetch.
    /// </summary>
    [System.Serializable]
    public class TopicAnimation
    {
        /// <summary>
        /// Byte counts of the part that is streaming now, written by the progress callbacks.
        /// NonSerialized keeps them out of the saved record.
        /// </summary>
        [NonSerialized] public long downloadedBytes;
        [NonSerialized] public long downloadedLength;

        /// <summary>
        /// The server's media assets for the topic, assigned by InitialiseDataFromQuizData at the
        /// end of each topic's pass. Most helpers read only element 0.
        /// </summary>
        public QD_MediaAsset[] localMedia = new QD_MediaAsset[0];
        public string[] localFilenames = new string[0];
        public string[] localFilenamesSubtitles = new string[0];
        /// <summary>
        /// Fraction of each part received, set by the progress callbacks and reset to 0 whenever a
        /// part or the whole topic restarts.
        /// </summary>
        [NonSerialized] public float[] progress = new float[0];

        public DownloadState videoDownloadState = DownloadState.Uninitialised;
        public DownloadState subtitleDownloadState = DownloadState.Uninitialised;

        /// <summary>
        /// Builds a relative demo path from the DemoVideoMnemonic folder and the file name of the
        /// first asset's HQ URL, e.g. a URL ending in /media/clip_hq.mp4 becomes the folder, the
        /// separator and clip_hq.mp4. Returns null when there are no assets or no HQ URL.
        /// </summary>
        public string GetDemoLocalHigh(int index)
        {
            if( localMedia.Length > 0)
            {
                if (localMedia[0].video_download_HQ_url == null || localMedia[0].video_download_HQ_url == string.Empty)
                    return null;

                char ds = System.IO.Path.DirectorySeparatorChar;
                string filename = System.IO.Path.GetFileName(localMedia[0].video_download_HQ_url);
                filename = GeneralData.DemoVideoMnemonic + ds + filename;
                return filename;
            }
                      
            return null;
        }

        /// <summary>
        /// Same shape as GetDemoLocalHigh but built from video_download_url, with no empty checks,
        /// so localMedia must hold at least one asset.
        /// </summary>
        public string GetDemoLocalLow(int index)
        {
            char ds = System.IO.Path.DirectorySeparatorChar;
            string filename = System.IO.Path.GetFileName(localMedia[0].video_download_url);
            filename = GeneralData.DemoVideoMnemonic + ds + filename;
            return filename;
        }

        /// <summary>
        /// Same shape again, built from the first asset's video_url; localMedia must not be empty.
        /// </summary>
        public string GetDemoLocalPath(int index)
        {
            char ds = System.IO.Path.DirectorySeparatorChar;
            string filename = System.IO.Path.GetFileName(localMedia[0].video_url);
            filename = GeneralData.DemoVideoMnemonic + ds + filename;
            return filename;
        }

        /// <summary>
        /// Absolute path of one part's video file; index must lie within localFilenames.
        /// </summary>
        public string LocalFullPath(int index)
        {
            return GetFullPathFromFilename(localFilenames[index]);
        }

        public string LocalFullPathSubtitles(int index)
        {
            return GetFullPathFromFilename(localFilenamesSubtitles[index]);
        }

        /// <summary>
        /// Unlike the other full-path helpers, this one is rooted at streamingAssetsPath under the
        /// demo folder and keeps only the file-name part of the stored subtitle name.
        /// </summary>
        public string GetDemoLocalFullPathSubtitles(int index)
        {
            char ds = System.IO.Path.DirectorySeparatorChar;
            string filename = System.IO.Path.GetFileName(localFilenamesSubtitles[index]);
            filename =  Application.streamingAssetsPath + ds + GeneralData.DemoVideoMnemonic + ds + filename;
            return filename;
        }

        /// <summary>
        /// Joins with '/' rather than DirectorySeparatorChar. The stored names are bare names from
        /// URLtoLocalFilename, so every result lies directly in persistentDataPath.
        /// </summary>
        public static string GetFullPathFromFilename(string filename)
        {
            return Application.persistentDataPath + "/" + filename;
        }

        /// <summary>
        /// A topic counts as having media only when its first asset has a non-empty
        /// video_download_url. Later parts and video_url are not looked at, and the download code
        /// treats a topic without media as complete.
        /// </summary>
        public bool HasLocalMedia()
        {
            if (localMedia == null || localMedia.Length == 0)
                return false;

            if (localMedia[0].video_download_url == null || localMedia[0].video_download_url == string.Empty)
                return false;

            return true;

        }

        /// <summary>
        /// Error, TryAgain, Downloading and Uninitialised all ask for a fetch; only Downloaded and
        /// FileNotFound do not.
        /// </summary>
        public bool NeedToDownloadVideo()
        {
            if (!HasLocalMedia())
                return false;

            return (videoDownloadState != DownloadState.Downloaded && videoDownloadState != DownloadState.FileNotFound);
        }

        /// <summary>
        /// This method has a side effect: a topic without media has its subtitle state set to
        /// Downloaded here, so such a topic never reports subtitles pending. Otherwise it applies
        /// the same rule as NeedToDownloadVideo.
        /// </summary>
        public bool NeedToDownloadSubtitles()
        {
            if (!HasLocalMedia())
                subtitleDownloadState = DownloadState.Downloaded;

            return (subtitleDownloadState != DownloadState.Downloaded && subtitleDownloadState != DownloadState.FileNotFound);
        }

        public bool NeedToDownloadData()
        {
            return (NeedToDownloadVideo() || NeedToDownloadSubtitles());
        }

        /// <summary>
        /// Resetting to Uninitialised makes NeedToDownloadSubtitles true. DownloadVideoAsync calls
        /// this whenever it refetches a video, so subtitles are fetched again together with their
        /// video.
        /// </summary>
        public void ForceStubtitleDownload()
        {
            subtitleDownloadState = DownloadState.Uninitialised;
        }
        /// <summary>
        /// Compares video_url index by index, so order matters; a different part count returns
        /// false and two empty arrays match. InitialiseDataFromQuizData uses a false result to
        /// treat the stored video files as stale.
        /// </summary>
        public bool CompareServerVideos(QD_MediaAsset[] serverMedia)
        {
            if(localMedia == null)
                return false;

            if (serverMedia.Length != localMedia.Length)
                return false;

            for (int count = 0; count < localMedia.Length; count++)
            {
                if (localMedia[count].video_url != serverMedia[count].video_url)
                {
                    Debug.Log(localMedia[count].video_url + " != " + serverMedia[count].video_url);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same comparison on subtitles_url, without logging the mismatch.
        /// </summary>
        public bool CompareServerSubtitle(QD_MediaAsset[] serverMedia)
        {
            if (localMedia == null)
                return false;

            if (serverMedia.Length != localMedia.Length)
                return false;

            for (int count = 0; count < localMedia.Length; count++)
            {
                if (localMedia[count].subtitles_url != serverMedia[count].subtitles_url)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Root object saved under the binary key. It holds one TopicAnimation per quiz topic,
    /// index-aligned with GameDataJSON_Data.data.quiz.topic once InitialiseDataFromQuizData has
    /// run.
    /// </summary>
    [System.Serializable]
    public class TopicAnimations : playerPrefsLoadSave
    {
        public TopicAnimation[] topicAnimations = new TopicAnimation[0];
    }

    public TopicAnimations topicAnimationsData = new TopicAnimations();

    /// <summary>
    /// Set once in Awake. Any later copy destroys its own GameObject, so the first instance is the
    /// one that lives across scene loads.
    /// </summary>
    public static TopicVideoManagerMP4 Instance { get; private set; }

    public GameObject imageToDisable;
    public GameObject imageToEnable;
     
    int DEBUG_videoTopicIndex = 0;
    /// <summary>
    /// Steps through the topics starting at index 1 on the first call and wrapping to 0 after the
    /// last; with three topics the calls return 1, 2, 0, 1.
    /// </summary>
    public TopicAnimation DEBUG_GetNextTopic()
    {
        DEBUG_videoTopicIndex++;
        if(DEBUG_videoTopicIndex >= topicAnimationsData.topicAnimations.Length)
        {
            DEBUG_videoTopicIndex = 0;
        }
        return topicAnimationsData.topicAnimations[DEBUG_videoTopicIndex];
    }

    int videoCallbackCount = 0;
    private bool bCoroutineRunning = false;
    Coroutine downloadCoroutine = null;

    /// <summary>
    /// Downloaded and FileNotFound end a topic's work. TryAgain adds a 3-second pause before the
    /// state returns to Downloading, and Uninitialised is the reset state that forces a fetch.
    /// </summary>
    public enum DownloadState { Downloaded, Downloading, Error, FileNotFound, TryAgain, Uninitialised}

    /// <summary>
    /// The duplicate check runs before anything else, so only the first instance switches the two
    /// images and registers the certificate callback.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        
        if(imageToDisable!= null)
        {
            imageToDisable.SetActive(false);
        }

        if (imageToEnable != null)
        {
            imageToEnable.SetActive(true);
        }

        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Registers a process-wide callback on ServicePointManager, which System.Net requests such
        // as the WebClient downloads below go through.
        ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);

    }

    /// <summary>
    /// Returns true at once when there are no policy errors, and false on a name mismatch or a
    /// missing certificate. Otherwise, for each chain status other than RevocationStatusUnknown, it
    /// rebuilds the chain with online revocation checks over the whole chain, a one-minute URL
    /// timeout and the unknown-revocation flags ignored, and it rejects on the first failed build.
    /// A chain whose statuses are all RevocationStatusUnknown, or that has none, is accepted.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                return false;

            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    continue;
                }
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
                    | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                    | X509VerificationFlags.IgnoreRootRevocationUnknown
                    | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
                bool chainIsValid = chain.Build((X509Certificate2)certificate);
                if (!chainIsValid)
                {
                    isOk = false;
                    break;
                }
            }
        }
        return isOk;
    }

    /// <summary>
    /// Tries the binary record first, then the older JSON string parsed with JsonUtility, and falls
    /// back to an empty record when parsing yields null. InitialiseDataFromQuizData must still run
    /// afterwards to size the record to the current topics.
    /// </summary>
    public void LoadVideoData()
    {
        topicAnimationsData = playerPrefsLoadSave.Load<TopicAnimations>("TopicAnimationsData_bin", true);

        if (topicAnimationsData == null)
        {
            string prefsData = playerPrefsLoadSave.Load<string>("TopicAnimationsData", false);
            if(prefsData != null)
            {
                Debug.Log(prefsData);
            }
            topicAnimationsData = JsonUtility.FromJson<TopicAnimations>(prefsData);
            if (topicAnimationsData == null)
            {
                Debug.Log("Failed to convert json - topicAnimationsData is null");
                topicAnimationsData = new TopicAnimations();
            }
        }
    }

    /// <summary>
    /// Nothing is written while GeneralData.DontAccessInternet() is true. Only the binary key is
    /// saved; the JSON key is only ever read here.
    /// </summary>
    public void SaveVideoData()
    {
        if (GeneralData.DontAccessInternet())
            return;

        playerPrefsLoadSave.Save("TopicAnimationsData_bin", topicAnimationsData, true);
    }
    /// <summary>
    /// Pausing is the only point where the record is written automatically; every other save has to
    /// call SaveVideoData.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus==true)
        {
            SaveVideoData();
        }
    }

    private void OnDestroy()
    {
        
    }

    /// <summary>
    /// Returns true when the topic has no subtitle names, so InitialiseDataFromQuizData pairs it
    /// with a length check against the server part count.
    /// </summary>
    public bool SubtitleFilesExist(TopicAnimation topicToCheck)
    {
        foreach (string filename in topicToCheck.localFilenamesSubtitles)
        {
            if (!System.IO.File.Exists(TopicAnimation.GetFullPathFromFilename(filename)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when the topic has no names at all; callers compare the name count with the
    /// server count separately.
    /// </summary>
    public bool VideoFilesExist(TopicAnimation topicToCheck)
    {
        foreach (string filename in topicToCheck.localFilenames)
        {
            if (!System.IO.File.Exists(TopicAnimation.GetFullPathFromFilename(filename)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks each stored file against the server asset at the same index: by MD5 when the server
    /// gives one, otherwise by byte length, and not at all when that length is 0. Fewer server
    /// assets than local names fails at once, and extra server assets are not looked at, which is
    /// why callers also compare counts. An exception while hashing is logged and that file passes.
    /// Example: a 5,000,000-byte file, no MD5 and Video_url_length 4,999,000 returns false.
    /// </summary>
    public bool VideoFilesExistAndCorrectSize(TopicAnimation topicToCheck, QD_MediaAsset[] serverMedia)
    {
        if (serverMedia.Length < topicToCheck.localFilenames.Length)
        {
            Debug.LogWarning("serverMedia length does not match topicToCheck.localFilenames Length " + serverMedia.Length + " and " + topicToCheck.localFilenames.Length);
            return false;
        }
        int count = 0;
        foreach (string filename in topicToCheck.localFilenames)
        {
            string fullFilename = TopicAnimation.GetFullPathFromFilename(filename);
            if (!System.IO.File.Exists(fullFilename))
                return false;
            if (serverMedia[count].Video_md5 != null && serverMedia[count].Video_md5 != String.Empty)
            {
                try
                {
                    var localMd5 = CalculateMD5(fullFilename);
                    if (localMd5 != serverMedia[count].Video_md5)
                    {
                        return false;
                    }
                }
                catch(Exception ex)
                {
                    Debug.LogError("VideoFilesExistAndCorrectSize Exception :" + ex.Message);
                }
            }
            else
            {
                if (serverMedia[count].Video_url_length == 0)
                {
                    Debug.LogWarning("serverMedia[count].video_url_length == 0, ignoring length check for " + serverMedia[count].video_url);
                }
                else
                {
                    FileInfo fi = new FileInfo(fullFilename);
                    if (fi.Length != serverMedia[count].Video_url_length)
                    {
                        Debug.Log("fi.Length (" + fi.Length + ") != serverMedia[count].Video_url_length (" + serverMedia[count].Video_url_length + ") " + fullFilename + " " + serverMedia[count].video_url);
                        return false;
                    }
                }
            }

            count++;
        }

        return true;
    }

    /// <summary>
    /// The state is reset before any delete, so the topic is fetched again even if a delete throws.
    /// Each failure is logged and the loop goes on with the rest of the files.
    /// </summary>
    public void DeleteLocalVideoFilesForTopic(TopicAnimation topicToDelete)
    {
        topicToDelete.videoDownloadState = DownloadState.Uninitialised;
        foreach (string filename in topicToDelete.localFilenames)
        {
            
            try
            {
                System.IO.File.Delete(TopicAnimation.GetFullPathFromFilename(filename));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }
    }

    /// <summary>
    /// Subtitle counterpart of DeleteLocalVideoFilesForTopic; the subtitle state ends Uninitialised
    /// whatever the deletes do.
    /// </summary>
    public void DeleteLocalSubtitleFilesForTopic(TopicAnimation topicToDelete)
    {
        topicToDelete.subtitleDownloadState = DownloadState.Uninitialised;
        foreach (string filename in topicToDelete.localFilenamesSubtitles)
        {
            try
            {
                System.IO.File.Delete(TopicAnimation.GetFullPathFromFilename(filename));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }
    }

    /// <summary>
    /// Deletes video files and then subtitle files, so both states end Uninitialised.
    /// </summary>
    public void DeleteLocalFilesForTopic(TopicAnimation topicToDelete)
    {
        DeleteLocalVideoFilesForTopic(topicToDelete);
        DeleteLocalSubtitleFilesForTopic(topicToDelete);
    }

    /// <summary>
    /// First removes every file in persistentDataPath whose extension is exactly ".mp4", tracked or
    /// not; the comparison is case-sensitive. It then resets each topic's video state and deletes
    /// its listed files, looping over the quiz topic count, so topicAnimations must be at least
    /// that long.
    /// </summary>
    public void DeleteLocal_VideoFiles()
    {
        var files = System.IO.Directory.GetFiles(Application.persistentDataPath);
        foreach (var fileToDelete in files)
        {
            string ext = System.IO.Path.GetExtension(fileToDelete);
            Debug.Log( "filename : " + fileToDelete + " Ext:" + ext);

            if (ext == ".mp4")
                System.IO.File.Delete(fileToDelete);
            
        }

        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            DeleteLocal_Video_FilesForTopic(topicAnimationsData.topicAnimations[count]);
        }
    }

    /// <summary>
    /// Resets and deletes subtitles for each quiz topic. Like DeleteLocal_VideoFiles, it needs
    /// topicAnimations to be at least as long as the topic list.
    /// </summary>
    public void DeleteLocal_Subtitles()
    {
        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            DeleteLocal_Subtitle_FilesForTopic(topicAnimationsData.topicAnimations[count]);
        }
    }

    /// <summary>
    /// Takes a bare file name. A missing file is skipped and IO errors are logged instead of
    /// thrown, so callers can delete inside loops.
    /// </summary>
    public void DeleteLocalFile(string localFilename)
    {
        try
        {
            string fullPath = TopicAnimation.GetFullPathFromFilename(localFilename);
            if(System.IO.File.Exists(fullPath))
                System.IO.File.Delete(fullPath);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    public void DeleteLocal_Video_FilesForTopic(TopicAnimation topicToDelete)
    {
        topicToDelete.videoDownloadState = DownloadState.Uninitialised;
        foreach (string filename in topicToDelete.localFilenames)
        {
            DeleteLocalFile(filename);
        }
    }

    public void DeleteLocal_Subtitle_FilesForTopic(TopicAnimation topicToDelete)
    {
        topicToDelete.subtitleDownloadState = DownloadState.Uninitialised;
        foreach (string filename in topicToDelete.localFilenamesSubtitles)
        {
            DeleteLocalFile(filename);
        }
    }

    /// <summary>
    /// Checks only the first part's subtitle file. A null topic, a topic with no assets or an asset
    /// without subtitles_url_md5 passes. The comparison is case-sensitive against the lowercase hex
    /// from CalculateMD5.
    /// </summary>
    private bool CheckSubtitleMD5(TopicAnimation topicAnimation)
    {
        if (topicAnimation == null)
            return true;

        if (topicAnimation.localMedia.Length == 0)
            return true;

        string md5 = topicAnimation.localMedia[0].subtitles_url_md5;
        if (md5 != null && md5 != String.Empty)
        {
            string filename = topicAnimation.LocalFullPathSubtitles(0);

            var localMd5 = CalculateMD5(filename);
            if (localMd5 != md5)
            {
                Debug.LogError("MD5 failed for " + filename + " server: " + md5 + " local: " + localMd5);
                return false;
            }
        }
        return true;

    }

    /// <summary>
    /// Keeps only the last path segment, so a URL ending in /media/part2.mp4 gives part2.mp4. Two
    /// URLs that end in the same name therefore map to the same local file.
    /// </summary>
    public string URLtoLocalFilename(string url)
    {
        return System.IO.Path.GetFileName(url);
    }

    /// <summary>
    /// Rebuilds each topic's local names from the server topics and returns true when any topic
    /// needs a video or subtitle fetch. It returns false without doing anything when quiz data is
    /// missing. When the stored topic count differs, every record is replaced with a fresh one and
    /// loses its states. A topic's files are deleted and renamed when the URLs changed, the counts
    /// differ or the files fail the size or MD5 check.
    /// </summary>
    public bool InitialiseDataFromQuizData()
    {        
        bool bNeedDownload = false;

        if (GameDataJSON_Data.data == null)
            return false;

        if (GameDataJSON_Data.data.quiz == null)
            return false;

        // An empty topic list is only logged. The record is then cut to zero topics and the method
        // returns false.
        if (GameDataJSON_Data.data.quiz.topic.Count == 0)
            Debug.LogError("GameDataJSON_Data.data.quiz.topic.Count == 0 - Quiz data not loaded? App will crash!");

        if (topicAnimationsData == null)
        {
            Debug.LogError("topicAnimationsData is null");
            topicAnimationsData = new TopicAnimations();
        }

        if (topicAnimationsData.topicAnimations == null)
            Debug.LogError("topicAnimationsData.topicAnimations is null");

        if (topicAnimationsData.topicAnimations.Length != GameDataJSON_Data.data.quiz.topic.Count)
        {
            topicAnimationsData.topicAnimations = new TopicAnimation[GameDataJSON_Data.data.quiz.topic.Count];
            for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
            {
                topicAnimationsData.topicAnimations[count] = new TopicAnimation();
            }
        }

        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            // All three tests run before the branch, so VideoFilesExistAndCorrectSize hashes or
            // measures files even when the URL comparison already forces a refetch.
            int serverFileCount = GameDataJSON_Data.data.quiz.topic[count].mediaAssets.Length;
            bool notEnoughFiles = (topicAnimationsData.topicAnimations[count].localFilenames.Length != serverFileCount);
            bool missingFiles = !VideoFilesExistAndCorrectSize(topicAnimationsData.topicAnimations[count], GameDataJSON_Data.data.quiz.topic[count].mediaAssets);
            bool compareServerVideos = !topicAnimationsData.topicAnimations[count].CompareServerVideos(GameDataJSON_Data.data.quiz.topic[count].mediaAssets);

            // Example: two names are stored and the server now lists three assets. notEnoughFiles
            // is true, the two old files are deleted and the video state becomes Uninitialised,
            // then three new names taken from the server video_urls are assigned with progress 0.
            if ( compareServerVideos || notEnoughFiles || missingFiles)
            {
                bNeedDownload = true;
                if(notEnoughFiles)
                {
                    Debug.Log("notEnoughFiles got:" + topicAnimationsData.topicAnimations[count].localFilenames.Length + " want:" + serverFileCount);
                }

                // either 0 or not enough, so re-initialise
                DeleteLocal_Video_FilesForTopic(topicAnimationsData.topicAnimations[count]);
                topicAnimationsData.topicAnimations[count].localFilenames = new string[serverFileCount];
                topicAnimationsData.topicAnimations[count].progress = new float[serverFileCount];

                for (int countPart = 0; countPart < serverFileCount; countPart++)
                {
                    string urlPath = GameDataJSON_Data.data.quiz.topic[count].mediaAssets[countPart].video_url;
                    string localFilename = URLtoLocalFilename(urlPath);

                    // Clears any file already at the new name, so the part is always fetched
                    // fresh.
                    DeleteLocalFile(localFilename);

                    topicAnimationsData.topicAnimations[count].localFilenames[countPart] = localFilename;
                    topicAnimationsData.topicAnimations[count].progress[countPart] = 0f;
                }
            }

            // Subtitle files
            if (topicAnimationsData.topicAnimations[count].CompareServerSubtitle(GameDataJSON_Data.data.quiz.topic[count].mediaAssets) == false
            || topicAnimationsData.topicAnimations[count].localFilenamesSubtitles.Length != serverFileCount
            || SubtitleFilesExist(topicAnimationsData.topicAnimations[count]) == false
            || CheckSubtitleMD5(topicAnimationsData.topicAnimations[count])== false)
            {
                // The checks above short-circuit in order, so CheckSubtitleMD5 only hashes once
                // SubtitleFilesExist has found every file. Subtitles the server reported missing
                // (FileNotFound) are left alone and not requested again. Any other mismatch clears
                // and renames the subtitle files and asks for a download.
                if( topicAnimationsData.topicAnimations[count].subtitleDownloadState != DownloadState.FileNotFound)
                {
                
                    bNeedDownload = true;
                    DeleteLocal_Subtitle_FilesForTopic(topicAnimationsData.topicAnimations[count]);
                    topicAnimationsData.topicAnimations[count].localFilenamesSubtitles = new string[serverFileCount];
                    // progress is shared with the video parts; here it is only resized when the
                    // video branch has not already sized it to the server count.
                    if (topicAnimationsData.topicAnimations[count].progress.Length != serverFileCount)
                    {
                        topicAnimationsData.topicAnimations[count].progress = new float[serverFileCount];
                    }
                    for (int countPart = 0; countPart < serverFileCount; countPart++)
                    {
                        string urlPath = GameDataJSON_Data.data.quiz.topic[count].mediaAssets[countPart].subtitles_url;
                        string localFilename = URLtoLocalFilename(urlPath);
                        DeleteLocalFile(localFilename);

                        topicAnimationsData.topicAnimations[count].localFilenamesSubtitles[countPart] = localFilename;
                        topicAnimationsData.topicAnimations[count].progress[countPart] = 0f;
                    }
                }
            }

            // Assigned last, so the comparisons above still see the previous assets. From here on
            // the record and the quiz data share the same array.
            topicAnimationsData.topicAnimations[count].localMedia = GameDataJSON_Data.data.quiz.topic[count].mediaAssets;
        }

        return bNeedDownload;
    }

    /// <summary>
    /// True when the current part's video_url already appears in an earlier part: any part of an
    /// earlier topic, or a lower part index in the same topic. Earlier topics without assets are
    /// skipped. Example: topic 0 has parts [a, b] and topic 1 has parts [c, b]; IsDuplicate(1, 1)
    /// finds b at topic 0, part 1 and returns true, while IsDuplicate(1, 0) reaches its own index
    /// and returns false.
    /// </summary>
    bool IsDuplicate(int currentTopicCount, int currentSectioCount)
    {
        for(int countTopic = 0; countTopic <= currentTopicCount; countTopic++)
        {
            if(topicAnimationsData.topicAnimations[countTopic].localMedia.Length > 0)
            {
                for (int countSection = 0; countSection < topicAnimationsData.topicAnimations[countTopic].localMedia.Length; countSection++)
                {
                    if (countTopic == currentTopicCount)
                    {
                        if (countSection >= currentSectioCount)
                            return false;
                    }

                    if (topicAnimationsData.topicAnimations[countTopic].localMedia[countSection].video_url ==
                        topicAnimationsData.topicAnimations[currentTopicCount].localMedia[currentSectioCount].video_url)
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts pending downloads per topic, not per file. A topic adds one for video and possibly
    /// one more for subtitles, and a topic beyond the stored array adds one. With bForceVideoLoad
    /// the method returns the stored topic count.
    /// </summary>
    public int CalculateFilesToDownload()
    {
        if (GeneralData.bForceVideoLoad)
            return topicAnimationsData.topicAnimations.Length;

        int FilesToDownload = 0;
        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            if (topicAnimationsData.topicAnimations.Length <= count)
            {
                FilesToDownload++;
            }
            else
            {
                bool missingFiles = !VideoFilesExistAndCorrectSize(topicAnimationsData.topicAnimations[count], GameDataJSON_Data.data.quiz.topic[count].mediaAssets);

                int serverFileCount = GameDataJSON_Data.data.quiz.topic[count].mediaAssets.Length;
                bool notEnoughFiles = (topicAnimationsData.topicAnimations[count].localFilenames.Length != serverFileCount);

                // NeedToDownloadData also covers subtitles, so pending subtitles count twice.
                // Example: topic 1 has a missing video and subtitles that pass, and topic 2 has
                // subtitles in Error. Topic 1 adds 1, and topic 2 adds 1 here and 1 below, so the
                // result is 3.
                if (missingFiles || notEnoughFiles || topicAnimationsData.topicAnimations[count].NeedToDownloadData())
                {
                    FilesToDownload++;
                }

                if(topicAnimationsData.topicAnimations[count].NeedToDownloadSubtitles())
                {
                    FilesToDownload++;
                }
                else if (topicAnimationsData.topicAnimations[count].HasLocalMedia() && topicAnimationsData.topicAnimations[count].subtitleDownloadState == DownloadState.Downloaded)
                {
                    // Only saved subtitles of a topic with media have a file to check.
                    string md5 = topicAnimationsData.topicAnimations[count].localMedia[0].subtitles_url_md5;
                    if (md5 != null && md5 != String.Empty)
                    {
                        string filename = topicAnimationsData.topicAnimations[count].LocalFullPathSubtitles(0);
                        var localMd5 = CalculateMD5(filename);
                        if (localMd5 != md5)
                        {
                            FilesToDownload++;
                        }
                    }
                }
            }
        }
        return FilesToDownload;
    }

    /// <summary>
    /// True from DownloadVideos until DownloadVideosAsync finishes its final pass.
    /// </summary>
    public bool AreVideosDownloading()
    {
        return bCoroutineRunning;
    }

    /// <summary>
    /// Starts at most one download run; a call made while bCoroutineRunning is set returns at once.
    /// The flag is set before the coroutine starts and is cleared only at the end of
    /// DownloadVideosAsync.
    /// </summary>
    public void DownloadVideos()
    {
        if (bCoroutineRunning)
            return;

        bCoroutineRunning = true;

        // Forces a full refetch. Topics whose first asset has a video_url are reset to
        // Uninitialised for both video and subtitles, and topics without assets are marked
        // Downloaded so the loops pass over them. The loop indexes topicAnimations by the quiz
        // topic count, so InitialiseDataFromQuizData must have run first.
        if (GeneralData.bForceVideoLoad)
        {
            for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
            {
                if (topicAnimationsData.topicAnimations[count].localMedia.Length > 0 && topicAnimationsData.topicAnimations[count].localMedia[0].video_url != null)
                {
                    topicAnimationsData.topicAnimations[count].videoDownloadState = DownloadState.Uninitialised;
                    topicAnimationsData.topicAnimations[count].subtitleDownloadState = DownloadState.Uninitialised;
                }
                else
                {
                    topicAnimationsData.topicAnimations[count].videoDownloadState = DownloadState.Downloaded;
                    topicAnimationsData.topicAnimations[count].subtitleDownloadState = DownloadState.Downloaded;
                }
            }
        }

        downloadCoroutine = StartCoroutine(DownloadVideosAsync());
    }

    /// <summary>
    /// True only while dontWantWIFI is false and HaveLANInternetAccess() reports no access.
    /// DownloadVideoPartAsync and the lastError setter both call it.
    /// </summary>
    public bool FailedWIFI()
    {
        if (!UpdateVideos.instance.dontWantWIFI && !GeneralData.HaveLANInternetAccess())
            return true;
        return false;
    }

    /// <summary>
    /// The dialogue is built only when no error screen is on, so the calls repeated every 2 seconds
    /// from DownloadVideoPartAsync do not rebuild it.
    /// </summary>
    private void SetWifiError()
    {
        if (!GeneralData.Instance.serverPanel.ErrorOn())
        {
            GeneralData.Instance.serverPanel.errorScreen.gameObject.SetActive(true);

            CalcDownloadedAmounts();
            // downloadLength - downloadedAmount + 20%
            int amount = (int)(((Instance.downloadLength - Instance.downloadedAmount)) * 1.2f);
            string warningTxt = translate.instance.ConvertString("Cannot find WiFi. Potential data usage");
            warningTxt += "\n\n";
            warningTxt += (amount / (1024 * 1024)).ToString() + "MB";
            GeneralData.Instance.serverPanel.errorScreen.SetupDialogue(warningTxt, UpdateVideos.instance.RetryWIFI, "Continue Without Wifi");
        }
    }
    
    /// <summary>
    /// Sends one streamed request for a part, but only while the topic state is Downloading; in any
    /// other state the coroutine ends without sending and partLoaded stays false. Before sending,
    /// it polls every 2 seconds until FailedWIFI is false and no error panel is on. The coroutine
    /// ends right after Send, and completion is reported through VideoPartDownloaded and
    /// partLoaded.
    /// </summary>
    public IEnumerator DownloadVideoPartAsync(int topicAnimationIndex, int partIndex)
    {

        partLoaded = false;
        if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Downloading)
        {
            while (true)
            {
                if (FailedWIFI())
                {
                    SetWifiError();
                }
                else
                {
                    // No WIFI Issues
                    if (GeneralData.Instance.serverPanel.ErrorOn())
                    {
                    }
                    else
                    {
                        // no error on, so can break out of loop
                        break;
                    }
                }
                yield return new WaitForSeconds(2.0f);
            }

            // The URL comes from localMedia and the target file from localFilenames at the same
            // part index, so the two arrays must stay aligned.
            HTTPRequest request = new HTTPRequest(new Uri(topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia[partIndex].video_url), VideoPartDownloaded);

            // Only this part's file is deleted, which clears any partial file, because
            // VideoPartDownloaded appends. The files of the topic's other parts stay.
            DeleteLocalFile(topicAnimationsData.topicAnimations[topicAnimationIndex].localFilenames[partIndex]);
            topicAnimationsData.topicAnimations[topicAnimationIndex].progress[partIndex] = 0.0f;
            topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloading;
            topicAnimationsData.topicAnimations[topicAnimationIndex].downloadedBytes = 0;
            // The tag carries the topic and part indices, which the progress and completion
            // callbacks cast back to find the record, the file and the progress slot.
            request.Tag = new DownloadVideoData(topicAnimationIndex, partIndex);
            request.OnProgress = VideoPartDownloadedProgress;
            // Setup streaming
            request.UseStreaming = true;
            // With this set, a stalled stream ends in a TimedOut state, which VideoPartDownloaded
            // turns into Error.
            request.EnableTimoutForStreaming = true;
            request.StreamFragmentSize = 512 * 1024; // 512 Kbytes
            request.DisableCache = true; // already saving it
            request.Send();

            yield return null;
        }
    }

    /// <summary>
    /// Flag shared by one part's coroutine and its callback. It is cleared at the start of each
    /// part and set only when streaming finishes, so only one part can be in flight at a time.
    /// </summary>
    public bool partLoaded { get; private set; }
    
    /// <summary>
    /// Acts on the topic DownloadVideosAsync is working on now. The TryAgain state ends
    /// DownloadVideoAsync's Error wait and makes the wait loops in DownloadVideosAsync stop without
    /// moving on to the next topic.
    /// </summary>
    public void TryAgain()
    {
        if(topicAnimationIndex < topicAnimationsData.topicAnimations.Length)
            topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.TryAgain;
    }

    /// <summary>
    /// Fetches one topic: the video parts one after another, then every subtitle part at once. A
    /// topic without media is marked Downloaded for both and the method returns. Subtitles are
    /// requested whenever NeedToDownloadSubtitles holds, even when the video was already complete,
    /// and those requests are not awaited here; DownloadVideosAsync polls their state afterwards.
    /// </summary>
    public IEnumerator DownloadVideoAsync(int topicAnimationIndex)
    {
        if (topicAnimationsData.topicAnimations[topicAnimationIndex].HasLocalMedia())
        {
            if (topicAnimationsData.topicAnimations[topicAnimationIndex].NeedToDownloadVideo())
            {
                topicAnimationsData.topicAnimations[topicAnimationIndex].ForceStubtitleDownload();

                // Part (Subtopic) setup...
                topicAnimationsData.topicAnimations[topicAnimationIndex].progress = new float[topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia.Length];

                // The starting state comes from the last part: Downloaded when its video_url
                // already appears earlier, Downloading otherwise. The part loop below passes over
                // each repeated part and fetches the others, so only a topic whose parts all repeat
                // stays Downloaded without a fetch.
                for (int count = 0; count < topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia.Length; count++)
                {
                    if (IsDuplicate(topicAnimationIndex, count))
                    {
                        topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloaded;
                    }
                    else
                    {
                        topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloading;
                    }
                }

                int countPart = 0;
                // countPart only moves on after success, FileNotFound or a repeated part. After an
                // Error the same part is tried again once the state leaves Error, through TryAgain
                // or ClearErrors.
                while (countPart < topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia.Length)
                {
                    partLoaded = false;

                    while (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Error)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.TryAgain)
                    {
                        yield return new WaitForSeconds(3.0f);
                        topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloading;
                    }

                    // A part whose video_url already appears earlier is on disk already. Any other
                    // part is fetched, also when the part before it left the topic Downloaded.
                    if (IsDuplicate(topicAnimationIndex, countPart))
                    {
                        countPart++;
                        continue;
                    }
                    // A Downloaded state left over from the starting-state loop or from the
                    // previous part must become Downloading, because DownloadVideoPartAsync only
                    // sends in that state.
                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Downloaded)
                        topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloading;

                    StartCoroutine(DownloadVideoPartAsync(topicAnimationIndex, countPart));
                    // Polls every 0.1 seconds. FileNotFound or Error ends the wait early;
                    // otherwise it ends when the callback raises partLoaded.
                    while (partLoaded == false)
                    {
                        if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.FileNotFound)
                        {
                            countPart++;
                            break;
                        }
                        else
                        {
                            if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Error)
                            {
                                break;
                            }
                        }
                        yield return new WaitForSeconds(0.1f);
                    }
           
                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState != DownloadState.Error)
                        countPart++;
                }
            }

            // The requests for all parts go out together, each writing its own file. Every
            // callback overwrites the one shared subtitle state, so the last callback to arrive
            // decides its final value.
            if (topicAnimationsData.topicAnimations[topicAnimationIndex].NeedToDownloadSubtitles())
            {
                topicAnimationsData.topicAnimations[topicAnimationIndex].subtitleDownloadState = DownloadState.Uninitialised;
                for(int countPart = 0; countPart < topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia.Length; countPart++)
                {
                    HTTPRequest request = new HTTPRequest(new Uri(topicAnimationsData.topicAnimations[topicAnimationIndex].localMedia[countPart].subtitles_url), VideoSubtitlesDownloaded);
                    request.Tag = new DownloadVideoData(topicAnimationIndex, countPart);
                    request.DisableCache = true; // already saving it
                    request.Send();
                }
            }
        }
        else
        {
            topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState = DownloadState.Downloaded;
            topicAnimationsData.topicAnimations[topicAnimationIndex].subtitleDownloadState = DownloadState.Downloaded;
        }
    }

    /// <summary>
    /// Index of the topic DownloadVideosAsync is working on; TryAgain reads it. DownloadVideoAsync
    /// and DownloadVideoPartAsync take a parameter of the same name, which hides this property
    /// inside them.
    /// </summary>
    public int topicAnimationIndex { get; private set; }
    /// <summary>
    /// Runs passes until a verification pass succeeds. Each pass walks the topics from 0, running
    /// DownloadVideoAsync and then waiting for the subtitle and video states to settle; topics
    /// whose video is already Downloaded skip the part loop. The verification loop then rechecks
    /// states and first-file MD5s and marks failures Error, so the next pass fetches those topics
    /// again.
    /// </summary>
    public IEnumerator DownloadVideosAsync()
    {
        int errorLoops = 0;
        bool needTobreak = false;
        while(needTobreak == false)
        {
            topicAnimationIndex = 0;
            while (topicAnimationIndex < GameDataJSON_Data.data.quiz.topic.Count)
            {
                // Waits for the topic's coroutine, so a topic started again after Error or TryAgain
                // never runs beside its earlier one.
                yield return StartCoroutine(DownloadVideoAsync(topicAnimationIndex));

                // A video in TryAgain also ends the subtitle wait, so the topic is restarted
                // without waiting for its subtitles.
                while (topicAnimationsData.topicAnimations[topicAnimationIndex].subtitleDownloadState != DownloadState.Downloaded)
                {
                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.TryAgain)
                    {
                        break;
                    }

                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].subtitleDownloadState == DownloadState.Error)
                    {
                        break;
                    }

                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].subtitleDownloadState == DownloadState.FileNotFound)
                    {
                        break;
                    }

                    Debug.Log( "Subtitles wait " + topicAnimationIndex);
                    yield return new WaitForSeconds(0.1f);
                }

                while (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState != DownloadState.Downloaded)
                {
                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.TryAgain)
                    {
                        break;
                    }

                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Error)
                    {
                        break;
                    }

                    if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.FileNotFound)
                    {
                        break;
                    }

                    Debug.Log("Video wait " + topicAnimationIndex);
                    yield return new WaitForSeconds(0.1f);
                }


                // Only the video state decides whether to move on; any state other than Downloaded
                // or FileNotFound runs the same topic again. Subtitle failures are caught by the
                // verification loop below.
                if (topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.Downloaded ||
                    topicAnimationsData.topicAnimations[topicAnimationIndex].videoDownloadState == DownloadState.FileNotFound)
                    topicAnimationIndex++;
            }

            bool bAllOK = true;
            // The timing only feeds the log line after the loop.
            float startTime = Time.realtimeSinceStartup;
            int numberChecked = 0;
            for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
            {
                // A topic without local media has no file to check.
                if (topicAnimationsData.topicAnimations[count].videoDownloadState == DownloadState.FileNotFound || !topicAnimationsData.topicAnimations[count].HasLocalMedia())
                    continue;

                // A video that is still not Downloaded ends the check at this topic and forces
                // another pass.
                if (topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.Downloaded)
                {
                    bAllOK = false;
                    break;
                }

                if (topicAnimationsData.topicAnimations[count].subtitleDownloadState != DownloadState.Downloaded &&
                    topicAnimationsData.topicAnimations[count].subtitleDownloadState != DownloadState.FileNotFound)
                {
                    bAllOK = false;
                    break;
                }
                // ONLY CHECK FIRST FILE
                if (topicAnimationsData.topicAnimations[count].localMedia[0].Video_md5 != null && topicAnimationsData.topicAnimations[count].localMedia[0].Video_md5 != String.Empty)
                {
                    numberChecked++;
                    string filename = TopicAnimation.GetFullPathFromFilename(topicAnimationsData.topicAnimations[count].localFilenames[0]);
                    var localMd5 = CalculateMD5(filename);
                    if (localMd5 != topicAnimationsData.topicAnimations[count].localMedia[0].Video_md5)
                    {
                        Debug.LogError("MD5 failed for " + filename + " wanted " + topicAnimationsData.topicAnimations[count].localMedia[0].Video_md5 + " got " + localMd5);
                        // An MD5 failure does not stop the loop, so later topics are still
                        // checked. With the state at Error, NeedToDownloadVideo is true and the
                        // next pass streams the topic's parts again; each part's file is deleted
                        // before its request.
                        topicAnimationsData.topicAnimations[count].videoDownloadState = DownloadState.Error;
                        lastError = "The video file did not download correctly (MD5 failure)";
                        bAllOK = false;
                    }
                }
                if (topicAnimationsData.topicAnimations[count].localMedia[0].subtitles_url_md5 != null && topicAnimationsData.topicAnimations[count].localMedia[0].subtitles_url_md5 != String.Empty)
                {
                    // Subtitle checksums stop being checked after 5 failed passes, so a bad server
                    // hash cannot keep the loop going forever. Video checksums have no such limit.
                    // Subtitles the server did not have (FileNotFound) have no file to check.
                    if (errorLoops < 5 && topicAnimationsData.topicAnimations[count].subtitleDownloadState == DownloadState.Downloaded)
                    {
                        if (!CheckSubtitleMD5(topicAnimationsData.topicAnimations[count]))
                        {
                            topicAnimationsData.topicAnimations[count].subtitleDownloadState = DownloadState.Error;
                            lastError = "The subtitle file did not download correctly (MD5 failure)";
                            bAllOK = false;
                        }
                    }
                }
            }
            // Refreshes the totals the progress display reads, since states may have just been
            // changed to Error.
            CalcDownloadedAmounts();
            float endTime = Time.realtimeSinceStartup;
            Debug.LogWarning(" Checked " + numberChecked + " MD5s in " + (endTime- startTime) + " seconds");
            if (bAllOK)
                needTobreak = true;
            else
            {
                errorLoops++;
            }
        }

        yield return null;

        bCoroutineRunning = false;
    }

    /// <summary>
    /// Stops the outer run through its stored handle when this component is disabled.
    /// </summary>
    private void OnDisable()
    {
        if(downloadCoroutine!= null)
        {
            StopCoroutine(downloadCoroutine);
            Debug.LogWarning("private void OnDisable() causing Exit of DownloadVideosAsync()");
        }
    }

    /// <summary>
    /// Starts a WebClient download of the topic's first subtitle file, outside the coroutine flow.
    /// The SubtitleDownload object updates the subtitle state itself when the download completes.
    /// </summary>
    public void SubtitlesDownload(int topicIndex)
    {
        new SubtitleDownload(topicIndex, topicAnimationsData);
    }

    /// <summary>
    /// Subtitle callback. A 404 or any other error status marks the topic FileNotFound. A
    /// successful response is written as text after each byte equal to 146 is replaced by 39. The
    /// topic becomes Downloaded as soon as any one of its parts finishes.
    /// </summary>
    public void VideoSubtitlesDownloaded(HTTPRequest request, HTTPResponse response)
    {
        DownloadVideoData tag = request.Tag as DownloadVideoData;

        // The timeout states, and any state other than Finished, mark the topic Error with a
        // message. A Finished request with a failing status marks it FileNotFound, which no
        // download loop requests again.
        switch (request.State)
        {
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                if (tag != null)
                {
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].subtitleDownloadState = DownloadState.Error;
                }
                // Assigning lastError goes through its setter, which may show the WiFi dialogue
                // instead of storing the text.
                lastError = translate.instance.ConvertString("The connecton timed out. You may have a poor quality internet connection.") + " " + translate.instance.ConvertString("Please try again.");

                break;

            default:
                if (request.Exception != null)
                {
                    lastError = request.Exception.Message;
                }
                else
                {
                    lastError = translate.instance.ConvertString("An Error occured") + " (" + request.State.ToString() + ")";
                }
                lastError += translate.instance.ConvertString("Please check your internet connection and try again.");

                topicAnimationsData.topicAnimations[tag.topicAnimationIndex].subtitleDownloadState = DownloadState.Error;

                break;

            case HTTPRequestStates.Finished:

                if (!response.IsSuccess)
                {
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].subtitleDownloadState = DownloadState.FileNotFound;
                    return;
                }

                // File.CreateText creates or overwrites the part's subtitle file, so an earlier
                // copy is replaced whole.
                StreamWriter writer = File.CreateText(topicAnimationsData.topicAnimations[tag.topicAnimationIndex].LocalFullPathSubtitles(tag.partIndex));

                try
                {
                    // The scan rewrites response.Data in place before DataAsText is read for the
                    // write.
                    for (int countScan = 0; countScan < response.Data.Length; countScan++)
                    {
                        if (response.Data[countScan] == 146)
                        {
                            response.Data[countScan] = 39;
                        }
                    }
                }
                catch
                {
                    Debug.LogError("Something went wrong checking: " + response.DataAsText);
                }
                writer.Write(response.DataAsText);
                writer.Dispose();
                topicAnimationsData.topicAnimations[tag.topicAnimationIndex].subtitleDownloadState = DownloadState.Downloaded;
                break;
        }
    }
    public void VideosDownload(int topicIndex)
    {
        new VideoDownload(topicIndex, topicAnimationsData);
    }

    /// <summary>
    /// Stores the part's fraction and byte counts and refreshes the totals. downloadedBytes counts
    /// one part only: it starts again from zero for every part, and downloadedLength holds the
    /// current part's length. Example: 3,000,000 of 12,000,000 bytes gives progress 0.25.
    /// </summary>
    public void VideoPartDownloadedProgress(HTTPRequest originalRequest, long downloaded, long downloadLength)
    {
        DownloadVideoData tag = (DownloadVideoData)originalRequest.Tag;
        float partProgress = (float)downloaded / (float)downloadLength;

        topicAnimationsData.topicAnimations[tag.topicAnimationIndex].progress[tag.partIndex] = partProgress;
        topicAnimationsData.topicAnimations[tag.topicAnimationIndex].downloadedBytes = downloaded;
        topicAnimationsData.topicAnimations[tag.topicAnimationIndex].downloadedLength = downloadLength;

        CalcDownloadedAmounts();
    }

    /// <summary>
    /// Each topic's length comes from its first server asset only; a topic without media uses its
    /// last reported downloadedLength instead. FileNotFound topics leave the total, Downloaded
    /// topics count in full, and Error, TryAgain or Uninitialised topics add nothing. Example: A
    /// Downloaded at 100 MB, B Downloading with 10 MB of a 40 MB asset received, C FileNotFound:
    /// downloadLength is 140 MB and downloadedAmount is 110 MB.
    /// </summary>
    private void CalcDownloadedAmounts()
    {
        downloadedAmount = 0;
        downloadLength = 0;
        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            long lengthFromFile;
            if (topicAnimationsData.topicAnimations[count].HasLocalMedia())
            {
                lengthFromFile = GameDataJSON_Data.data.quiz.topic[count].mediaAssets[0].Video_url_length;
            }
            else
            {
                lengthFromFile = topicAnimationsData.topicAnimations[count].downloadedLength;
            }

            if (topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.FileNotFound)
            {
                downloadLength += lengthFromFile;
            }

            if (topicAnimationsData.topicAnimations[count].videoDownloadState == DownloadState.Downloaded)
            {
                downloadedAmount += lengthFromFile;
            }
            else if (topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.Error
            && topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.TryAgain
            && topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.Uninitialised)
            {
                downloadedAmount += topicAnimationsData.topicAnimations[count].downloadedBytes;
            }
        }
    }

    /// <summary>
    /// Recomputed on every call. It returns 0 when no length is known, e.g. when every topic is
    /// FileNotFound or every length is 0. With the totals above it gives 110 / 140, about 0.786.
    /// </summary>
    public float GetDownloadProgress()
    {
        CalcDownloadedAmounts();
        if (downloadLength > 0)
        {
            return (float)downloadedAmount / (float)downloadLength;
        }
        return 0;
    }

    private string _lastError = String.Empty;
    /// <summary>
    /// Byte totals across all topics, rewritten whole by CalcDownloadedAmounts; SetWifiError reads
    /// them through Instance.
    /// </summary>
    public long downloadedAmount;
    public long downloadLength;
    /// <summary>
    /// While FailedWIFI is true, an assigned message is dropped and the WiFi dialogue is shown
    /// instead, so GetLastError keeps returning the previous text.
    /// </summary>
    string lastError
    {
        get
        {
            return _lastError;
        }

        set
        {
            if (FailedWIFI())
            {
                SetWifiError();
            }
            else
            {
                _lastError = value;
            }
        }
    }

    public string GetLastError()
    {
        return (lastError);
    }

    /// <summary>
    /// With streaming on, this callback runs with Processing while fragments arrive and with
    /// Finished at the end, as well as on timeout or failure. Timeouts and other failures set
    /// Error, which DownloadVideoAsync waits on.
    /// </summary>
    public void VideoPartDownloaded(HTTPRequest req, HTTPResponse resp)
    {
        DownloadVideoData tag = null;
        if(req == null)
        {
            Debug.Log("VideoPartDownloaded, req==null");
            return;
        }

        tag = req.Tag as DownloadVideoData;
        switch (req.State)
        {
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                if (tag != null)
                {
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].videoDownloadState = DownloadState.Error;
                }
                lastError = translate.instance.ConvertString("The connecton timed out. You may have a poor quality internet connection.") + " " + translate.instance.ConvertString("Please try again.");
                videoCallbackCount++;

                break;

            default:
                // The status code is added only when a response exists; otherwise req.ToString()
                // fills the code slot.
                if (req.Exception != null && req.Exception.Message != string.Empty)
                {
                    lastError = req.Exception.Message;
                    if( resp != null)
                    {
                        lastError += " " + translate.instance.ConvertString("(Code: ") + resp.StatusCode + ")";
                    }
                }
                else
                {
                    lastError = translate.instance.ConvertString("An Error occured") + " " + translate.instance.ConvertString("(Code: ") + req.ToString() + ")";
                }
                lastError += translate.instance.ConvertString("Please check your internet connection and try again.");
                Debug.Log(lastError);

                if (tag != null)
                {
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].videoDownloadState = DownloadState.Error;
                }

                videoCallbackCount++;

                break;
            case HTTPRequestStates.Processing:
            case HTTPRequestStates.Finished:

                // A 404, or any other error status, marks the whole topic FileNotFound and nothing
                // is written. The waiting loops then skip the part, and the topic no longer counts
                // towards the total length.
                if (resp!=null && !resp.IsSuccess )
                {
                    // File not found or refused
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].videoDownloadState = DownloadState.FileNotFound;
                    return;
                }

                List<byte[]> fragments = resp.GetStreamedFragments();
                if (fragments != null)
                {
                    try
                    {
                        // FileMode.Append keeps the fragments of earlier callbacks.
                        // DownloadVideoPartAsync deletes the part's file before sending, so a
                        // retried part does not stack on an old partial file.
                        using (FileStream fs = new FileStream(TopicAnimation.GetFullPathFromFilename(topicAnimationsData.topicAnimations[tag.topicAnimationIndex].localFilenames[tag.partIndex]), FileMode.Append))
                        {
                            // Write all fragments to the disk
                            foreach (byte[] data in fragments)
                                if (data != null)
                                    fs.Write(data, 0, data.Length);
                            fs.Flush();
                            fs.Close();
                        }
                    }
                    catch(Exception ex)
                    {
                        Debug.LogError(ex.Message);
                        topicAnimationsData.topicAnimations[tag.topicAnimationIndex].videoDownloadState = DownloadState.Error;

                    }

                }

                // Only the last callback sets Downloaded. Earlier fragment callbacks leave the
                // state at Downloading.
                if (resp.IsStreamingFinished)
                {
                    topicAnimationsData.topicAnimations[tag.topicAnimationIndex].videoDownloadState = DownloadState.Downloaded;
                    videoCallbackCount++;
                }

                // partLoaded is raised on the last callback only, so DownloadVideoAsync waits for
                // the whole part before it moves on to the next one.
                if (resp.IsStreamingFinished)
                    partLoaded = true;
 
                break;
        }
    }

    /// <summary>
    /// Stricter than the verification pass: a topic in FileNotFound, or with subtitles in
    /// FileNotFound, makes this false. Always false while a run is active.
    /// </summary>
    public bool AreAllDownloaded()
    {
        if (bCoroutineRunning)
            return (false);

        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            if (topicAnimationsData.topicAnimations[count].videoDownloadState != DownloadState.Downloaded)
            {
                return false;
            }

            if (topicAnimationsData.topicAnimations[count].subtitleDownloadState != DownloadState.Downloaded)
            {
                return false;
            }
        }

        return (true);
    }
    
    /// <summary>
    /// Looks only at video states; subtitle errors are not reported here.
    /// </summary>
    public bool DownloadError_DownloadingVideos()
    {
        for(int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            if (topicAnimationsData.topicAnimations[count].videoDownloadState == DownloadState.Error)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only video Error states are reset to Uninitialised, which NeedToDownloadVideo still treats
    /// as needing a fetch. Subtitle Error states are left for the next pass of the download loop.
    /// </summary>
    public void ClearErrors()
    {
        for (int count = 0; count < GameDataJSON_Data.data.quiz.topic.Count; count++)
        {
            if (topicAnimationsData.topicAnimations[count].videoDownloadState == DownloadState.Error)
                topicAnimationsData.topicAnimations[count].videoDownloadState = DownloadState.Uninitialised;
        }
    }

    /// <summary>
    /// Hashes the whole file and returns 32 lowercase hex digits without dashes, the form every
    /// server MD5 string here is compared against with case-sensitive equality. Opening with
    /// FileMode.Open throws when the file is missing.
    /// </summary>
    public string CalculateMD5(string fullFilePath)
    {

                using (var md5 = MD5.Create())
                {
            Debug.Log("Calc MD5 for " + fullFilePath);
            using (var stream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read))
                    {
                        var hash = md5.ComputeHash(stream);
                        var ret = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
                stream.Close();
                        return ret;
                    }
                }

    }
        
    /// <summary>
    /// Request tag that pairs a topic index with a part index.
    /// </summary>
    public class DownloadVideoData
    {
        public int topicAnimationIndex;
        public int partIndex;

        public DownloadVideoData(int topicAnimationIndex, int partIndex)
        {
            this.topicAnimationIndex = topicAnimationIndex;
            this.partIndex = partIndex;
        }
    }

    /// <summary>
    /// WebClient path for a topic's first subtitle file only. Constructing the object starts the
    /// download, sets the state to Downloading and reports the result through
    /// HandleDownloadComplete.
    /// </summary>
    public class SubtitleDownload
    {
        public int topicIndex;
        public TopicAnimations topicAnimationsData;

        public string destination;
        public SubtitleDownload(int topicIndex, TopicAnimations topicAnimationsData)
        {
            this.topicIndex = topicIndex;
            this.topicAnimationsData = topicAnimationsData;

            destination = topicAnimationsData.topicAnimations[topicIndex].LocalFullPathSubtitles(0);
            Uri source = new Uri(topicAnimationsData.topicAnimations[topicIndex].localMedia[0].subtitles_url);
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                client.DownloadFileCompleted += HandleDownloadComplete;
                        try
                        {
                    topicAnimationsData.topicAnimations[topicIndex].subtitleDownloadState = TopicVideoManagerMP4.DownloadState.Downloading;
                    client.DownloadFileAsync(source, destination);
                        }
                        catch (Exception error)
                        {
                            Debug.LogError("Failed to download file due to " + error);
                        }
                    }

        }

        /// <summary>
        /// On success the file is read whole, scanned, and written back over itself from position
        /// 0. The length does not change, so no truncation is needed. On failure the partial file
        /// is emptied rather than deleted and the state becomes Error.
        /// </summary>
        public void HandleDownloadComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                using (FileStream sourceStream = new FileStream(destination, FileMode.Open, FileAccess.ReadWrite))
                {
                    byte[] buffer = new byte[(int)sourceStream.Length];
                    sourceStream.Read(buffer, 0, (int)sourceStream.Length);
                    for (int count = 0; count < (int)sourceStream.Length; count++)
                    {
                        if (buffer[count] == 146)
                        {
                            buffer[count] = 39;
                        }
                    }
                    sourceStream.Position = 0;
                    sourceStream.Write(buffer, 0, (int)sourceStream.Length);
                    sourceStream.Flush();
                    sourceStream.Close();
                    topicAnimationsData.topicAnimations[topicIndex].subtitleDownloadState = DownloadState.Downloaded;
                }
            }
            else
            {
                // Failed... empty the partial file
                using (FileStream sourceStream = new FileStream(destination, FileMode.Truncate))
                {
                    sourceStream.Flush();
                    sourceStream.Close();
                }
                Debug.LogError(e.Error.ToString() + " " + destination);
                topicAnimationsData.topicAnimations[topicIndex].subtitleDownloadState = DownloadState.Error;
            }
        }
    }

    /// <summary>
    /// WebClient path for the topic's first video part only, writing to localFilenames[0]. Its
    /// progress and completion handlers update the same record as the BestHTTP path.
    /// </summary>
    public class VideoDownload
    {
        public int topicIndex;
        public TopicAnimations topicAnimationsData;
        public string destination;

        public VideoDownload( int topicIndex, TopicAnimations topicAnimationsData)
        {
            this.topicIndex = topicIndex;
            this.topicAnimationsData = topicAnimationsData;

            destination = TopicAnimation.GetFullPathFromFilename(topicAnimationsData.topicAnimations[topicIndex].localFilenames[0]);
            Uri source = new Uri(topicAnimationsData.topicAnimations[topicIndex].localMedia[0].video_url);
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                client.DownloadProgressChanged += HandleDownloadProgress;
                client.DownloadFileCompleted += HandleDownloadComplete;
                try
                {
                    topicAnimationsData.topicAnimations[topicIndex].videoDownloadState = TopicVideoManagerMP4.DownloadState.Downloading;
                    client.DownloadFileAsync(source, destination);
                }
                catch (Exception error)
                {
                    Debug.LogError("Failed to download file due to " + error);
                }
            }


        }
        /// <summary>
        /// Example: Video_url_length 20,000,000 at 35 percent gives downloadedBytes 20,000,000 × 35
        /// / 100 = 7,000,000 and progress[0] 0.35. Multiplying before the divide keeps the long
        /// result exact. progress must hold at least one element.
        /// </summary>
        public void HandleDownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            topicAnimationsData.topicAnimations[topicIndex].downloadedLength = GameDataJSON_Data.data.quiz.topic[topicIndex].mediaAssets[0].Video_url_length;
            topicAnimationsData.topicAnimations[topicIndex].downloadedBytes = topicAnimationsData.topicAnimations[topicIndex].downloadedLength * e.ProgressPercentage;
            topicAnimationsData.topicAnimations[topicIndex].downloadedBytes /= 100;

            topicAnimationsData.topicAnimations[topicIndex].progress[0] = (e.ProgressPercentage / 100f);

            TopicVideoManagerMP4.Instance.CalcDownloadedAmounts();
        }

        /// <summary>
        /// Success sets Downloaded with no size or MD5 check. Failure empties the partial file and
        /// sets Error.
        /// </summary>
        public void HandleDownloadComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                topicAnimationsData.topicAnimations[topicIndex].videoDownloadState = DownloadState.Downloaded;
            }
            else
            {
                // Failed... empty the partial file
                using (FileStream sourceStream = new FileStream(destination, FileMode.Truncate))
                {
                    sourceStream.Flush();
                    sourceStream.Close();
                }
                Debug.LogError(e.Error.ToString() + " " + destination);
                topicAnimationsData.topicAnimations[topicIndex].videoDownloadState = DownloadState.Error;
            }
        }
    }
}
