// Part of the plain stand-in of the Windows Runtime: collection views (Windows.UI.Xaml.Data).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Windows.UI.Xaml.Data
{
    /// <summary>
    /// Only CollectionGroups is declared in this stub. The Windows Runtime interface also tracks a
    /// current item (CurrentItem, CurrentPosition, MoveCurrentTo) and loads more items on demand.
    /// </summary>
    public interface ICollectionView : IList<object>
    {
        IList<object> CollectionGroups { get; }
    }

    // The source of a ListView bound through {Binding Source={StaticResource cvs}}.
    public sealed class CollectionViewSource : DependencyObject
    {
        private object _source;
        private bool _grouped;

        internal event Action ViewChanged;

        public object Source
        {
            get => _source;
            set { if (!Equals(_source, value)) { _source = value; Update(); } }
        }

        public bool IsSourceGrouped
        {
            get => _grouped;
            set { if (_grouped != value) { _grouped = value; Update(); } }
        }

        public ICollectionView View { get; private set; }

        private void Update()
        {
            (View as CollectionView)?.Detach();
            View = _source == null ? null : new CollectionView(_source, _grouped);
            ViewChanged?.Invoke();
        }
    }

    internal sealed class CollectionViewGroup
    {
        public CollectionViewGroup(object group, IList<object> items) { Group = group; GroupItems = items; }
        public object Group { get; }
        public IList<object> GroupItems { get; }
    }

    // A flat, read-only view of the source (the groups' items one after another when grouped).
    internal sealed class CollectionView : ReadOnlyCollection<object>, ICollectionView, INotifyCollectionChanged
    {
        private readonly object _source;
        private readonly List<object> _groups;
        private readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();

        public CollectionView(object source, bool grouped) : base(new List<object>())
        {
            _source = source;
            _groups = grouped ? new List<object>() : null;
            Build();
        }

        public IList<object> CollectionGroups => _groups;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void Build()
        {
            Detach();
            Items.Clear();
            _groups?.Clear();
            Watch(_source);
            if (!(_source is IEnumerable e)) return;
            foreach (var g in e)
            {
                if (_groups == null)
                {
                    Items.Add(g);
                    continue;
                }
                Watch(g);
                // This stub has no ItemsPath: a group's items are the group itself when it is
                // enumerable, else none. The Windows Runtime can read them from the property that
                // ItemsPath names.
                var items = g is IEnumerable ie ? ie.Cast<object>().ToList() : new List<object>();
                _groups.Add(new CollectionViewGroup(g, items));
                foreach (var i in items) Items.Add(i);
            }
        }

        private void Watch(object o)
        {
            if (!(o is INotifyCollectionChanged ncc)) return;
            ncc.CollectionChanged += OnSourceChanged;
            _watched.Add(ncc);
        }

        internal void Detach()
        {
            foreach (var w in _watched) w.CollectionChanged -= OnSourceChanged;
            _watched.Clear();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Build();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
