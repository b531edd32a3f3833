using System;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Busy.
	/// </summary>
	public class Busy : IDisposable
	{
		/// <summary>
		/// Meant for a using block: IsBusy becomes true when created and false when disposed.
		/// </summary>
		private readonly BaseViewModel _viewModel;

		private readonly object _sync = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="Busy"/> class.
		/// </summary>
		public Busy(BaseViewModel viewModel)
		{
			_viewModel = viewModel;
			// The flag is set by a call queued to the main thread, so it may still be false when
			// the constructor returns.
			Device.BeginInvokeOnMainThread(() =>
				{
					lock (_sync)
					{
						_viewModel.IsBusy = true;
					}
				}
			);
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public void Dispose()
		{
			// The reset is queued the same way, so it runs after the queued set.
			Device.BeginInvokeOnMainThread(() =>
				{
					lock (_sync)
					{
						_viewModel.IsBusy = false;
					}
				}
			);
		}
	}


	/// <summary>
	/// Refreshing state.
	/// </summary>
	public class Refreshing : IDisposable
	{
		private readonly BaseViewModel _viewModel;

		private readonly object _sync = new object();

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public Refreshing(BaseViewModel viewModel)
		{
			_viewModel = viewModel;
			// This mirrors Busy, but for IsRefreshing.
			Device.BeginInvokeOnMainThread(() =>
			{
				lock (_sync)
				{
					_viewModel.IsRefreshing = true;
				}
			});
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public void Dispose()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				lock (_sync)
				{
					_viewModel.IsRefreshing = false;
				}
			});
		}
	}
}
