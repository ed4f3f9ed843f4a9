/*
 * Fetches translations and spoken audio from the web API and writes sound files into the temporary
 * folder. SpeakLine, and the URL branches of ProcessSoundUrl, download through DownloadToTemp. A
 * dictionary sound is either a URL, downloaded the same way, or WAV bytes read from the dictionary
 * under the shared lock and written directly. The caller gives the file name, so a later call with
 * the same name replaces the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace libdict
{
    public partial class EuLibs
    {
        #region Translation, speech and sounds

        public async Task<EuTranslationResult> GetTranslation(string text, string fromLang, string toLang, string tag)
        {
            // Text and both language codes are escaped. A failed request or non-success status
            // makes GetStringAsync throw instead of returning a result.
            var json = await Http.GetStringAsync(ApiBase + "translate?text=" + Uri.EscapeDataString(text)
                + "&from=" + Uri.EscapeDataString(fromLang) + "&to=" + Uri.EscapeDataString(toLang));
            using (var doc = JsonDocument.Parse(json))
            {
                // The answer must be a JSON object with a string result property; GetProperty
                // throws otherwise.
                return new EuTranslationResult { Result = doc.RootElement.GetProperty("result").GetString() };
            }
        }

        /// <summary>
        /// Writes the spoken line into the temporary folder under toFileName (libId: -1 default, 4010 UK, 4005 US voice).
        /// </summary>
        public Task<bool> SpeakLine(string line, int libId, string toFileName)
        {
            // libId goes into the query unchanged as the voice number.
            return DownloadToTemp(ApiBase + "speak?text=" + Uri.EscapeDataString(line) + "&voice=" + libId, toFileName);
        }

        private async Task<bool> DownloadToTemp(string url, string fileName)
        {
            // A failed download or write throws through the task, so the true below is the only
            // value this ever returns.
            var data = await Http.GetByteArrayAsync(url);
            // Creates the temporary folder when it is missing and does nothing when it exists.
            Directory.CreateDirectory(_tempDir);
            File.WriteAllBytes(Path.Combine(_tempDir, fileName), data);
            return true;
        }

        /// <summary>
        /// Writes the sound a page's sound/ link names ("dicId/key", a sound of that dictionary, or a URL)
        /// into the temporary folder under fileName; false when there is no such sound.
        /// </summary>
        public Task<bool> ProcessSoundUrl(string url, string fileName)
        {
            try
            {
                // A link starting with http, in any letter case, is downloaded as it stands.
                if (url == null || url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return DownloadToTemp(url, fileName);
                }
                // Declared outside the lock so the file write below happens after the lock is
                // released.
                byte[] wav;
                lock (_sync)
                {
                    var slash = url.IndexOf('/');
                    int dicId;
                    // The part before the first slash must parse as a whole number; "abc" or "/x"
                    // give false. Example: "3/hello%20there" gives dicId 3 and key "hello there".
                    if (slash <= 0 || !int.TryParse(url.Substring(0, slash), out dicId))
                    {
                        return Task.FromResult(false);
                    }
                    // An unknown dicId leaves dict null, which leads to false further down.
                    var dict = _dicts.FirstOrDefault(d => d.Info.DicId == dicId);
                    var key = Uri.UnescapeDataString(url.Substring(slash + 1));
                    var sound = dict == null ? null : dict.Sound(key);
                    // A dictionary sound that is itself a URL is downloaded. The download starts
                    // here and finishes after the lock is left, since the task is returned without
                    // awaiting it.
                    if (sound != null && sound.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        return DownloadToTemp(sound, fileName);
                    }
                    wav = dict == null ? null : dict.SoundWav(key);
                }
                if (wav == null)
                {
                    return Task.FromResult(false);
                }
                // Writing happens outside the lock, using the bytes read under it.
                Directory.CreateDirectory(_tempDir);
                File.WriteAllBytes(Path.Combine(_tempDir, fileName), wav);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                // Exceptions thrown before a task exists are returned as a faulted task, so
                // callers see them on await, like download failures.
                return Task.FromException<bool>(e);
            }
        }

        #endregion
    }
}
