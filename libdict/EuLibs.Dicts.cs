using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    public partial class EuLibs
    {
        #region Installed dictionaries

        private const int PageLoadMs = 500;

        /// <summary>
        /// The installed dictionaries in lookup order: for explanations, for the tap popup, and
        /// the speech packs (none can be installed yet).
        /// </summary>
        public IAsyncAction GetExpOrderList(IList<QuaveFenInfo> expOrder, IList<QuaveFenInfo> mouseOrder, IList<QuaveFenInfo> speechOrder)
        {
            lock (_sync)
            {
                RefreshLocalDictionaries();
                foreach (var dict in _dicts)
                {
                    expOrder.Add(dict.Info);
                    mouseOrder.Add(dict.Info);
                }
            }
            return Task.CompletedTask.AsAsyncAction();
        }

        /// <summary>
        /// Keeps the order and the visibility of the installed dictionaries as the lists show them.
        /// </summary>
        public void SaveExpOrderList(IList<QuaveFenInfo> expOrder, IList<QuaveFenInfo> mouseOrder, IList<QuaveFenInfo> speechOrder)
        {
            lock (_sync)
            {
                var ordered = new List<EuDictionary>();
                foreach (var info in expOrder)
                {
                    var dict = _dicts.FirstOrDefault(d => d.Info.DicId == info.DicId);
                    if (dict != null && !ordered.Contains(dict))
                    {
                        dict.Info.Visible = info.Visible;
                        ordered.Add(dict);
                    }
                }
                ordered.AddRange(_dicts.Where(d => !ordered.Contains(d)));
                _dicts.Clear();
                _dicts.AddRange(ordered);
                _user.Dicts = _dicts.Select(d => new EuDictRecord { Id = d.Info.DicId, Visible = d.Info.Visible }).ToList();
                SaveUserData();
            }
        }

        /// <summary>
        /// Removes a downloaded or imported dictionary and its file. The main dictionary stays.
        /// </summary>
        public void DeleteDict(int dicId)
        {
            lock (_sync)
            {
                if (dicId == MainDicId)
                {
                    throw new InvalidOperationException("The main dictionary cannot be deleted.");
                }
                var dict = _dicts.FirstOrDefault(d => d.Info.DicId == dicId);
                if (dict == null)
                {
                    return;
                }
                _dicts.Remove(dict);
                if (File.Exists(dict.FilePath))
                {
                    File.Delete(dict.FilePath);
                }
                _user.Dicts.RemoveAll(d => d.Id == dicId);
                SaveUserData();
            }
        }

        /// <summary>
        /// Adds the dictionaries of a picked folder where they are. The engine reads dictionaries only in
        /// the local folder and the folders in it, so a folder elsewhere answers false and the page
        /// offers to copy its files in.
        /// </summary>
        public Task<bool> ScanDictFolder(StorageFolder folder)
        {
            lock (_sync)
            {
                var dir = Path.GetFullPath(folder.Path) + Path.DirectorySeparatorChar;
                if (!dir.StartsWith(Path.GetFullPath(_localDir) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    return Task.FromResult(false);
                }
                RefreshLocalDictionaries();
                return Task.FromResult(_dicts.Any(d => d.FilePath.StartsWith(dir, StringComparison.Ordinal)));
            }
        }

        /// <summary>
        /// The version of the main dictionary.
        /// </summary>
        public string GetMainDictVersion()
        {
            lock (_sync)
            {
                var main = _dicts.FirstOrDefault(d => d.Info.DicId == MainDicId);
                return main == null ? string.Empty : main.Info.Version.ToString();
            }
        }

        /// <summary>
        /// A place on an entry page for each visible online dictionary, filled through
        /// onlineDictLoadFinishHandler when the service answers.
        /// </summary>
        private void AddOnlineSections(EuExplainPage page, string word, List<QuaveFenExplainSection> sections)
        {
            foreach (var dict in VisibleDicts().Where(d => d.OnlineUrl != null))
            {
                var divid = "online_" + dict.Info.DicId;
                page.BeginDict("dict_" + dict.Info.DicId, dict.Info.Name);
                page.Paragraph("<span id=\"" + divid + "\">Loading\u2026</span>");
                page.EndDict();
                sections.Add(new QuaveFenExplainSection { Name = dict.Info.Name, Divid = divid, Libid = dict.Info.DicId });
                LoadOnline(dict.OnlineUrl + Uri.EscapeDataString(word), divid);
            }
        }

        private async void LoadOnline(string url, string divid)
        {
            // The answer goes into the page by its script, so it is handed on once the page has had time to load.
            var shown = Task.Delay(PageLoadMs);
            var data = new EuOnlineDicData { Divid = divid };
            try
            {
                using (var response = await Http.GetAsync(url).ConfigureAwait(false))
                {
                    data.Html = response.StatusCode == HttpStatusCode.NotFound ? "No entry."
                        : EuExplainPage.Html(JsonDocument.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().ConfigureAwait(false))
                            .RootElement.GetProperty("exp").GetString());
                    data.Success = true;
                }
            }
            catch (Exception)
            {
                // Success stays false: the page keeps its place as it is.
            }
            await shown.ConfigureAwait(false);
            onlineDictLoadFinishHandler?.Invoke(data);
        }

        #endregion
    }
}
