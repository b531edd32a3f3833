using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Core.ViewModel
{
	/// <summary>
	/// Base notify.
	/// </summary>
	public class BaseNotify : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Occurs when property changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Destionary entries of list of PropertyActions
		/// </summary>
		private readonly Dictionary<string, List<Action>> _actions = new Dictionary<string, List<Action>>();

		/// <summary>
		/// Subscribe to event
		/// </summary>
		public BaseNotify()
		{
			// The instance listens to its own event, so per-property actions in _actions run
			// whenever a property change is raised.
			PropertyChanged += onPropertyChanged;
		}

		/// <summary>
		/// Dispose and unsubscrive from event
		/// </summary>
		public virtual void Dispose()
		{
			// Disposing clears both the action table and every handler, including the
			// self-subscription made in the constructor.
			ClearEvents();
		}

		/// <summary>
		/// Setter for Properties that automatically calls that PropertyChanged event is unique.
		/// </summary>
		/// <param name="currentValue"></param>
		/// <param name="newValue"></param>
		/// <param name="propertyName"></param>
		/// <typeparam name="T"></typeparam>
		public bool SetPropertyChanged<T>(ref T currentValue, T newValue, [CallerMemberName]string propertyName ="")
		{
			return System.ComponentModel.BaseNotify.SetProperty(PropertyChanged, this, ref currentValue, newValue, propertyName);
		}

		/// <summary>
		/// Sets the property chanted.
		/// </summary>
		/// <param name="propertyName">Property set.</param>
		public void SetPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Flow Event for PropertyChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="propertyChangedEventArgs"></param>
		private void onPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			List<Action> actions;
			// A null property name matches no entry, so no actions run for it.
			if (propertyChangedEventArgs.PropertyName == null || !_actions.TryGetValue(propertyChangedEventArgs.PropertyName, out actions))
				return;

			foreach (var item in actions)
				item.Invoke();
		}

        /// <summary>
        /// Clear all the subscribed to events
        /// </summary>
        public void ClearEvents()
		{
			_actions.Clear();

			if (PropertyChanged == null)
				return;

			// Handlers are removed one by one from a snapshot of the invocation list, so every
			// handler is detached, including onPropertyChanged.
			foreach (var invocation in PropertyChanged.GetInvocationList())
				PropertyChanged -= (PropertyChangedEventHandler)invocation;
		}
	}
}
