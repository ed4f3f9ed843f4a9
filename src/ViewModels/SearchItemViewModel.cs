/*
 * Represents one row in the search results or word history. It carries the dictionary index entry,
 * a few flags for how the row is shown, and a delete command that routes to the callback object
 * set by the owner.
 */
using Quavefen.Support;
using Quavefen.Support.UI;
using libdict;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Networking.BackgroundTransfer;
using Windows.UI.Xaml.Media;

namespace Quavefen.ViewModels
{
   public class SearchItemViewModel : INotifyPropertyChanged
   {
      public EuDBIndex DbIndex { get; set; }

      public event PropertyChangedEventHandler PropertyChanged;
      public ICmdHistoryListViewEditCallback Callback;

      private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
      {
         PropertyChangedEventHandler handler = PropertyChanged;
         if (null != handler)
         {
            handler(this, new PropertyChangedEventArgs(propertyName));
         }
      }


      public string TestName
      {
         get
         {
            // Returns the current time on every read and never raises PropertyChanged for it.
            return DateTime.Now.ToString();
         }
      }

      public bool IsSugWord { get; set; }

      public int ItemType { get; set; }

      bool _showDesc;

      public bool ShowDesc
      {
            get { return _showDesc; }
            set
            {
                if (value != _showDesc)
                {
                    _showDesc = value;
                    NotifyPropertyChanged("ShowDesc");
                }
            }
      }

      public DelegateCommand<SearchItemViewModel> DeleteItemCommand
      {
         // Callback must be assigned before this getter runs, since the command is built from one
         // of its methods. Each read creates a new command.
         get { return new DelegateCommand<SearchItemViewModel>( Callback.OnDeleteHistoryItemAction ); }
      }

      public int TaskFlag { get; set; }
   }
}
