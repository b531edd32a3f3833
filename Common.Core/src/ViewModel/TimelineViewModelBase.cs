using System;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// Timeline feed base in which an element's Time is its key. The first and last keys are read
    /// from the two ends of Elements, and DateTime.Now is used when the list is empty.
    /// </summary>
    public abstract class TimelineViewModelBase<TElement> : FeedViewModelBase<DateTime, TElement> where TElement : class, ITimeEntity
    {
        protected override DateTime GetKeyValue(TElement element)
        {
            return element.Time;
        }

        protected override DateTime GetFirstKeyValue()
        {
            if (Elements.Count > 0)
                return Elements[0].Time;
            return DateTime.Now;
        }

        protected override DateTime GetLastKeyValue()
        {
            if (Elements.Count > 0)
                return Elements[Elements.Count - 1].Time;
            return DateTime.Now;
        }
    }


    /// <summary>
    /// Observable collection carrying a Name, built from an initial sequence of items.
    /// </summary>
    public class NamedGroup<T> : Core.Tools.ObservableCollectionFast<T> where T : class
    {
        public NamedGroup(System.Collections.Generic.IEnumerable<T> list) : base(list) { }

        public string Name
        {
            get;
            set;
        }
    }
}
