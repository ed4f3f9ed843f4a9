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
        #region Installed dictionaries (issue 7)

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

        public Task<bool> ScanDictFolder(StorageFolder folder)
        {
            return Task.FromException<bool>(new NotImplementedException("Importing dictionaries: issue 7."));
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

        #endregion
    }
}
