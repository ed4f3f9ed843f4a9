using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    public partial class EuLibs
    {
        #region Translation, speech and sounds (issue 6)

        public Task<EuTranslationResult> GetTranslation(string text, string fromLang, string toLang, string tag)
        {
            return Task.FromException<EuTranslationResult>(new NotImplementedException("Translation: issue 6."));
        }

        public Task<bool> SpeakLine(string line, int libId, string toFileName)
        {
            return Task.FromException<bool>(new NotImplementedException("Speech: issue 6."));
        }

        /// <summary>
        /// Writes the sound a page's sound/ link names ("dicId/key", a sound of that dictionary)
        /// into the temporary folder under fileName; false when there is no such sound.
        /// </summary>
        public Task<bool> ProcessSoundUrl(string url, string fileName)
        {
            try
            {
                if (url == null || url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return Task.FromException<bool>(new NotImplementedException("Sounds from the web: issue 6."));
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
                        return Task.FromException<bool>(new NotImplementedException("Sounds from the web: issue 6."));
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
