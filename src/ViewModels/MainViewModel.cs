/*
 * Holds the state the main pages bind to: search results and history word lists, download items,
 * study lists, and display flags such as the app colour, loading indicator and last sync time. The
 * two search collections are created once in the constructor and their setters are private, so
 * callers refill them through LoadWordData and LoadHistoryList and bindings keep following the
 * same instances. Scalar properties raise PropertyChanged only when the value actually changes.
 * The list properties are plain auto-properties that report nothing when reassigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.UI;
using Windows.UI.Xaml.Media;
using Windows.Data.Xml.Dom;
using Windows.Networking.BackgroundTransfer;

using libdict;
using Windows.Storage;
using Newtonsoft.Json;
using Quavefen.Support;
using Quavefen.Entity;

namespace Quavefen.ViewModels
{
   public class MainViewModel : INotifyPropertyChanged
   {

      /// <summary>
      /// Exposed as a field, but its own collection events still report added and removed download
      /// items to anything bound to it.
      /// </summary>
      public ObservableCollection<DownloadItem> downloadDictList = new ObservableCollection<DownloadItem>();

      public event PropertyChangedEventHandler PropertyChanged;

      private void NotifyPropertyChanged(String propertyName)
      {
         PropertyChangedEventHandler handler = PropertyChanged;
         if (null != handler)
         {
            handler(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      public class ItemCollection : ObservableCollection<Object>
      {
         ObservableCollection<QuaveFenInfo> itemCollection = new ObservableCollection<QuaveFenInfo>();
         public ItemCollection()
         {
         }
      }

      public MainViewModel()
      {
         SearchResults = new ObservableCollection<SearchItemViewModel>();
         HistoryWordList = new ObservableCollection<SearchItemViewModel>();
      }



      public void LoadWordData(IEnumerable<SearchItemViewModel> list)
      {
            // Clears first and then adds each item one at a time, so bound views see a reset
            // followed by one add notification per item. An empty input leaves the results empty.
            SearchResults.Clear();
            foreach(var item in list)
            {

                SearchResults.Add(item);
            }
      }

      public void LoadHistoryList(IEnumerable<SearchItemViewModel> list)
      {
         HistoryWordList.Clear();
         foreach (var item in list)
         {

            HistoryWordList.Add(item);
         }
      }


      string _lastSyncUpdateTime = "";

      public string LastSyncUpdateTime
      {
         get { return _lastSyncUpdateTime; }
         set
         {
            if (value != _lastSyncUpdateTime)
            {
               _lastSyncUpdateTime = value;
               NotifyPropertyChanged("LastSyncUpdateTime");
            }
         }
      }
        SolidColorBrush _appColor;

        public SolidColorBrush AppColor
        {
            get { return _appColor; }
            set
            {
                // object.Equals also handles null, so assigning null when the brush is already
                // null raises nothing.
                if (object.Equals(_appColor, value))
                {
                    return;
                }
                _appColor = value;
                NotifyPropertyChanged("AppColor");
            }
        }

        bool _showLoading;

        public bool ShowLoading
        {
            get { return _showLoading; }
            set
            {
                if (object.Equals(_showLoading, value))
                {
                    return;
                }
                _showLoading = value;
                NotifyPropertyChanged("ShowLoading");
            }
        }

      public ObservableCollection<SearchItemViewModel> SearchResults { get; private set; }

      public ObservableCollection<SearchItemViewModel> HistoryWordList { get; private set; }

      /// <summary>
      /// Reassigning this list raises no notification, so views already bound to it are not told of
      /// the new list.
      /// </summary>
      public List<StudyWordGroup<StudyGroupItemModel>> WordBookList { get; set; }

      public List<StudyWordGroup<StudyGroupItemModel>> NoteList { get; set; }

      private ItemCollection _Collection = new ItemCollection();
      public ItemCollection Collection
      {
         get
         {
            return _Collection;
         }
      }

      public List<StudyCategroyModel> StudyCategroyList { get; set; }
   }
}
