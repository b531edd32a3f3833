/*
 * Generic base for keyed, paged feeds. Subclasses supply key accessors and two loaders: results
 * for the first key go above existing items, and results for the last key go below. This class
 * merges each batch, sorted by key descending, into Elements. Refresh fills an empty list or
 * prepends items, LoadPrevious appends older ones, and ReReadFeed clears and reloads. Each load
 * runs inside a Refreshing scope, and State becomes NoData when nothing is shown.
 */
using Common.Core.Helpers;
using Common.Core.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	public abstract class FeedViewModelBase<TKey, TElement> : BaseViewModel where TElement : class
	{
		private HubsState _state;
		public HubsState State
		{
			set { SetPropertyChanged(ref _state, value); }
			get { return _state; }
		}

		#region Public properties

		public virtual int SyncInterval => 5;

		public bool HasMoreData { set; get; }

		/// <summary>
		/// With the default interval of 5, a refresh 3 seconds after LastRefresh is refused and one
		/// at 6 seconds is allowed. LastRefresh starts at DateTime.MinValue, so the first refresh
		/// passes.
		/// </summary>
		public bool CanRefresh => (DateTime.Now - LastRefresh).TotalSeconds > SyncInterval;
		public DateTime LastRefresh { get; set; }

		private ObservableCollectionFast<TElement> _elements;

		public ObservableCollectionFast<TElement> Elements
		{
			get { return _elements; }
			set { SetPropertyChanged(ref _elements, value); }
		}

		#endregion

		#region Event Handlers

		public enum HubsState { Normal, NoData }

		#endregion

		#region Abstract methods
		protected abstract Task<IEnumerable<TElement>> LoadNext(TKey value);

		protected abstract Task<IEnumerable<TElement>> LoadPrevious(TKey value);

		protected abstract TKey GetFirstKeyValue();
		protected abstract TKey GetLastKeyValue();

		protected abstract TKey GetKeyValue(TElement element);

		#endregion

		#region Constructors

		protected FeedViewModelBase()
		{
			HasMoreData = true;
			Elements = new ObservableCollectionFast<TElement>();
		}

		#endregion

		#region Commands

		Command _refreshElementsCommand;

		/// <summary>
		/// Can-execute combines the busy flag, the refreshing flag and the CanRefresh throttle.
		/// </summary>
		public Command RefreshElementsCommand => _refreshElementsCommand ?? (_refreshElementsCommand = new Command(async () => await RefreshElements(), () => IsNotBusy && !IsRefreshing && CanRefresh));

		Command _loadPreviousElementsCommand;

		public Command LoadPreviousElementsCommand => _loadPreviousElementsCommand ?? (_loadPreviousElementsCommand = new Command(async () =>
		{
			if (HasMoreData)
			{
				await LoadPrevious();
			}
		}, () => IsNotBusy));

		public virtual async Task RefreshElements()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
			{
				// An empty list is built from scratch starting at the first key; otherwise the
				// batch for the first key is prepended.
				if (Elements.Count == 0)
				{
					var elements = await LoadPrevious(GetFirstKeyValue());
					ResetElements(elements);
				}
				else
				{
					var elements = await LoadNext(GetFirstKeyValue());
					AppendElementsToTop(elements);
				}

				// Only this method updates LastRefresh, so the other load paths do not affect the
				// CanRefresh throttle.
				LastRefresh = DateTime.Now;
			}
		}

		public async Task ReReadFeed()
		{
			if (IsBusy || IsRefreshing)
				return;

			HasMoreData = true;
			Elements.Clear();
			using (new Refreshing(this))
			{
				var elements = await LoadPrevious(GetFirstKeyValue());
				ResetElements(elements);
			}
		}

		public async Task LoadPrevious()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
			{
				var elements = await LoadPrevious(GetLastKeyValue());
				AppendElementsToBottom(elements);
			}
		}


		public async Task LoadNext()
		{
			if (IsRefreshing)
				return;

			using (new Refreshing(this))
			{
				var elements = await LoadNext(GetFirstKeyValue());
				AppendElementsToTop(elements);
			}
		}

		#endregion

		#region DataManipulationHelpers

		protected virtual void AppendElementsToTop(IEnumerable<TElement> elements)
		{
			if (elements == null)
				return;

			var elementsList = OrderElements(elements);

			// An empty batch adds nothing; it only sets State to NoData if Elements is still
			// empty, and to Normal otherwise.
			if (!elementsList.Any())
			{
				State = (Elements.Any() ? HubsState.Normal : HubsState.NoData);
				return;
			}

			// The insert is queued to the main thread, so Elements changes after this method
			// returns.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				Elements.AddRangeTop(elementsList, false);
			});
		}

		protected virtual void AppendElementsToBottom(IEnumerable<TElement> elements)
		{
			if (elements == null)
				return;

			var elementsList = OrderElements(elements);

			if (!elementsList.Any())
			{
				State = (Elements.Any() ? HubsState.Normal : HubsState.NoData);
				return;
			}

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				Elements.AddRangeBottom(elementsList, false);
			});
		}

		protected virtual List<TElement> OrderElements(IEnumerable<TElement> elements)
		{
			// Sorts by key descending, so keys 1, 3, 2 become 3, 2, 1. The default comparer must
			// be able to compare TKey, or ToList throws.
			return elements.OrderByDescending(GetKeyValue).ToList();
		}

		protected void ResetElements(IEnumerable<TElement> elements)
		{
			// Null and empty batches both clear the list and set NoData; unlike the append
			// helpers, these updates run on the calling thread.
			if (elements == null)
			{
				Elements.Clear();
				State = HubsState.NoData;
				return;
			}

			var elementsList = new List<TElement>(OrderElements(elements));

			if (!elementsList.Any())
			{
				Elements.Clear();
				State = HubsState.NoData;
			}
			else
			{
				State = HubsState.Normal;
				Elements.Reset(elementsList);
			}
		}

		#endregion Private
	}
}
