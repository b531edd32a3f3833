using System;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// An element of a timeline feed, ordered by its Time.
    /// </summary>
    public interface ITimeEntity
    {
        DateTime Time { get; }
    }
}
