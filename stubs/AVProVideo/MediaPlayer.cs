// Stands in for AVPro Video's MediaPlayer (RenderHeads.Media.AVProVideo), a video renderer. Nothing is
// decoded or drawn: it opens the local file or URL it is given (a missing local file fails), reports a
// duration (an MP4 file's own 'mvhd' duration when it has one, else a fixed 10 s) and advances its
// position with the simulated clock (UnityEngine.Time.deltaTime) in Update.
using System;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaControl
    {
        bool CanPlay();
        bool IsSeeking();
        bool IsFinished();
        bool IsPlaying();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

        public const float FallbackDurationMs = 10000f;

        public string m_VideoPath;
        bool opened, playing, finished;
        float durationMs, timeMs;

        public IMediaControl Control => this;
        public IMediaInfo Info => this;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            m_VideoPath = path;
            if (string.IsNullOrEmpty(path)) return false;
            bool isUrl = path.Contains("://") && !path.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
            string file = path.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(path).LocalPath : path;
            if (!isUrl && !File.Exists(file))
            {
                Debug.LogError("[AVProVideo] Error: File not found " + path);
                return false;
            }
            durationMs = isUrl ? FallbackDurationMs : ReadMp4DurationMs(file) ?? FallbackDurationMs;
            opened = true;
            playing = autoPlay;
            return true;
        }

        public void Play() { if (!opened) return; if (finished) { timeMs = 0; finished = false; } playing = true; }
        public void Pause() { playing = false; }
        public void Stop() { playing = false; }
        public void CloseVideo() { opened = playing = finished = false; timeMs = durationMs = 0; }

        void Update()
        {
            if (!opened || !playing) return;
            timeMs += Time.deltaTime * 1000f;
            if (timeMs >= durationMs) { timeMs = durationMs; playing = false; finished = true; }
        }

        bool IMediaControl.CanPlay() => opened;
        bool IMediaControl.IsSeeking() => false;
        bool IMediaControl.IsFinished() => finished;
        bool IMediaControl.IsPlaying() => playing;
        float IMediaControl.GetCurrentTimeMs() => timeMs;
        void IMediaControl.Seek(float ms) { if (!opened) return; timeMs = Mathf.Clamp(ms, 0, durationMs); finished = timeMs >= durationMs; }
        float IMediaInfo.GetDurationMs() => durationMs;

        // The duration held in the movie header ('mvhd' box) of an MP4 file, or null when there is none.
        static float? ReadMp4DurationMs(string file)
        {
            byte[] d;
            using (var fs = File.OpenRead(file)) { d = new byte[Math.Min(fs.Length, 1 << 20)]; fs.ReadExactly(d, 0, d.Length); }
            for (int i = 0; i + 32 <= d.Length; i++)
            {
                if (d[i] != 'm' || d[i + 1] != 'v' || d[i + 2] != 'h' || d[i + 3] != 'd') continue;
                int v = d[i + 4], p = i + 8 + (v == 1 ? 16 : 8);
                if (p + (v == 1 ? 12 : 8) > d.Length) return null;
                double scale = BE(d, p, 4), duration = BE(d, p + 4, v == 1 ? 8 : 4);
                return scale > 0 && duration > 0 ? (float)(duration * 1000 / scale) : (float?)null;
            }
            return null;
        }

        static double BE(byte[] d, int p, int n) { double r = 0; for (int k = 0; k < n; k++) r = r * 256 + d[p + k]; return r; }
    }
}
