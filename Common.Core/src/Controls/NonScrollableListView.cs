/*
 * Lays out one view per item of ItemsSource inside a StackLayout, with no scrolling of its own.
 * Each view comes from ItemTemplate with its item as the binding context. A dictionary maps items
 * to views so that removals can find them. Replacing ItemsSource rebuilds everything and moves the
 * collection-changed subscription from the old source to the new one. When the source is
 * observable, adds, removes and resets are applied to the stack one change at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class NonScrollableListView : ContentView
    {
        private readonly StackLayout _stack;

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource",
            typeof(IList),
            typeof(NonScrollableListView),
            new List<object>(),
            BindingMode.TwoWay,
            propertyChanged: itemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(NonScrollableListView),
            new DataTemplate(typeof(ViewCell)),
            BindingMode.TwoWay);

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(
             "Orientation",
             typeof(StackOrientation),
             typeof(NonScrollableListView),
             StackOrientation.Vertical,
             BindingMode.TwoWay,
             propertyChanged: orientationChanged);

        /// <summary>
        /// Keyed by item, so an item that appears twice, or that equals another by Equals, makes
        /// the second Add throw. A null item cannot be a key.
        /// </summary>
        private readonly Dictionary<object, Xamarin.Forms.View> _views = new Dictionary<object, Xamarin.Forms.View>();

        /// <summary>
        /// The handler on the current observable source, removed when the source is replaced.
        /// </summary>
        private NotifyCollectionChangedEventHandler _collectionChanged;

        public NonScrollableListView()
        {
            // Orientation here is the bindable default, Vertical; later changes reach the stack
            // through orientationChanged.
            _stack = new StackLayout
            {
                Orientation = Orientation,
                VerticalOptions = VerticalOptions
            };
            Content = _stack;
        }

        /// <summary>
        /// The old handler is detached before the new source is walked, so the old collection stops
        /// editing the stack. The new subscription is added only after the initial views exist.
        /// </summary>
        private static void itemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = bindable as NonScrollableListView;

            if (listView == null || oldValue == newValue)
                return;

            var stack = listView._stack;
            stack.Children.Clear();
            listView._views.Clear();
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= listView._collectionChanged;

            // A null or non-IList value leaves the control empty and unsubscribed.
            var enumerable = newValue as IList;
            if (enumerable == null)
                return;

            foreach (var item in enumerable)
            {
                var view = listView.createView(item);
                stack.Children.Add(view);
                listView._views.Add(item, view);
            }

            var observableCollection = enumerable as INotifyCollectionChanged;

            if (observableCollection == null)
                return;

            onItemsSourceCollectionChanged(listView, observableCollection);
        }

        /// <summary>
        /// The lambda is stored in _collectionChanged at the moment it is subscribed, which is what
        /// lets itemsSourceChanged remove it later.
        /// </summary>
        private static void onItemsSourceCollectionChanged(NonScrollableListView listView, INotifyCollectionChanged observableCollection)
        {
            var stack = listView._stack;

            observableCollection.CollectionChanged += listView._collectionChanged = (sender, args) =>
            {
                IList newItems = args.NewItems ?? new List<object>();
                IList oldItems = args.OldItems ?? new List<object>();

                // Other actions, such as Replace and Move, match no case and leave the views
                // unchanged.
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Views are inserted at consecutive positions starting from
                        // NewStartingIndex, which keeps source order. For example, adding two
                        // items at index 3 places their views at 3 and 4.
                        int index = args.NewStartingIndex;
                        foreach (var item in newItems)
                        {
                            var view = listView.createView(item);
                            stack.Children.Insert(index, view);
                            listView._views.Add(item, view);
                            index++;
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Each removed item must still be in the map, since the indexer throws for
                        // a missing key.
                        foreach (var item in oldItems)
                        {
                            stack.Children.Remove(listView._views[item]);
                            listView._views.Remove(item);
                        }
                        break;
                    // A reset event carries no items, so the views are rebuilt from the current
                    // ItemsSource.
                    case NotifyCollectionChangedAction.Reset:
                        stack.Children.Clear();
                        listView._views.Clear();
                        foreach (var item in listView.ItemsSource)
                        {
                            var view = listView.createView(item);
                            stack.Children.Add(view);
                            listView._views.Add(item, view);
                        }
                        break;
                }
            };
        }

        private static void orientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var listView = bindable as NonScrollableListView;

            if (listView == null || oldValue == newValue)
                return;

            listView._stack.Orientation = (StackOrientation)newValue;
        }

        /// <summary>
        /// Accepts a template that produces either a ViewCell, whose View is used, or a View
        /// itself; any other outcome throws. With the default template, which creates an empty
        /// ViewCell, cell.View is null, so the call reaches the NotSupportedException naming
        /// ViewCell.
        /// </summary>
        private Xamarin.Forms.View createView(object item)
        {
            var content = ItemTemplate?.CreateContent();
            var cell = content as ViewCell;
            var view = cell != null ? cell.View : content as Xamarin.Forms.View;

            if (view != null)
            {
                view.BindingContext = item;
                return view;
            }

            if (ItemTemplate == null)
                throw new Exception("ItemTemplate is null");

            if (content == null)
                throw new Exception("ItemTemplate is empty");

            throw new NotSupportedException($"{content.GetType()} is not supported by {nameof(ItemTemplate)}");
        }
    }
}
