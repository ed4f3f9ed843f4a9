using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    public partial class EuLibs
    {
        #region Translation, speech and sounds (issue 6)

        private const string SpeechApi = "http://api.dictservice.example/api/v2/";
        private static readonly HttpClient SpeechHttp = new HttpClient();

        public async Task<EuTranslationResult> GetTranslation(string text, string fromLang, string toLang, string tag)
        {
            var json = await SpeechHttp.GetStringAsync(SpeechApi + "translate?text=" + Uri.EscapeDataString(text)
                + "&from=" + Uri.EscapeDataString(fromLang) + "&to=" + Uri.EscapeDataString(toLang));
            using (var doc = JsonDocument.Parse(json))
            {
                return new EuTranslationResult { Result = doc.RootElement.GetProperty("result").GetString() };
            }
        }

        /// <summary>
        /// Writes the spoken line into the temporary folder under toFileName (libId: -1 default, 4010 UK, 4005 US voice).
        /// </summary>
        public Task<bool> SpeakLine(string line, int libId, string toFileName)
        {
            return DownloadToTemp(SpeechApi + "speak?text=" + Uri.EscapeDataString(line) + "&voice=" + libId, toFileName);
        }

        private async Task<bool> DownloadToTemp(string url, string fileName)
        {
            var data = await SpeechHttp.GetByteArrayAsync(url);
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
                if (url == null || url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return DownloadToTemp(url, fileName);
                }
                byte[] wav;
                lock (_sync)
                {
                    var slash = url.IndexOf('/');
                    int dicId;
                    if (slash <= 0 || !int.TryParse(url.Substring(0, slash), out dicId))
                    {
                        return Task.FromResult(false);
                    }
                    var dict = _dicts.FirstOrDefault(d => d.Info.DicId == dicId);
                    var key = Uri.UnescapeDataString(url.Substring(slash + 1));
                    var sound = dict == null ? null : dict.Sound(key);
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
                Directory.CreateDirectory(_tempDir);
                File.WriteAllBytes(Path.Combine(_tempDir, fileName), wav);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                return Task.FromException<bool>(e);
            }
        }

        #endregion
    }
}
