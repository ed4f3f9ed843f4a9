/*
 * Wraps one background download as a bindable item: the file name and the DownloadOperation it
 * tracks, plus a status string and a percent value that raise PropertyChanged when they change. A
 * bound list row therefore updates as whoever drives the transfer writes to these properties. Its
 * delete command hands the operation to QuavefenHttpApi.RemoveDownloadTaskAction.
 */
using Quavefen.QuavefenApi;
using Quavefen.Entity;
using Quavefen.Pages;
using Quavefen.Support.UI;

using Windows.Foundation;
using Windows.Networking.BackgroundTransfer;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;

namespace Quavefen.ViewModels
{
   public class DownloadItem : INotifyPropertyChanged
   {
      public string DownloadFileName { get; set; }
      public DownloadOperation operation { get; set; }
      public DelegateCommand<DownloadItem> DeleteCommand
      {
         // A new command is built on every read, and the item to act on comes in as the command
         // parameter rather than from this instance.
         get { return new DelegateCommand<DownloadItem>(OnDeleteAction); }
      }
      private void OnDeleteAction(DownloadItem item)
      {
         QuavefenApi.QuavefenHttpApi.RemoveDownloadTaskAction(item.operation);
      }
      private string downloadStatus;

      public string DownloadStatus
      {
         get { return downloadStatus; }
         set
         {
            // Skipping equal values keeps repeated status and progress updates from raising
            // redundant notifications.
            if (value != downloadStatus)
            {
               downloadStatus = value;

               OnPropertyChanged("DownloadStatus");
            }

         }
      }

      private double percent;

      public double Percent
      {
         get { return percent; }
         set
         {
            if (value != percent)
            {
               percent = value;

               OnPropertyChanged("Percent");
            }
         }
      }
      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }
   }
}
