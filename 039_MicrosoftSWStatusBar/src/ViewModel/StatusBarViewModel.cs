/*
 * Holds the status bar's text, progress value and progress bar visibility for binding. Each
 * property setter raises a change notification. The constructor subscribes handlers to three
 * events from the shared event aggregator, and those events are the only input that changes the
 * state after construction.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.SW.Event;
using Microsoft.SW.Event.StatusBar;

namespace Microsoft.SW.StatusBar.ViewModel
{
	[Export(typeof(StatusBarViewModel))]
	public class StatusBarViewModel : BindableBase
	{
		private string _statusContent;
		public string StatusContent
		{
			get { return _statusContent; }
			set { _statusContent = value; OnPropertyChanged("StatusContent"); }
		}

		/// <summary>
		/// Visibility.Visible is the enum's zero value, so the progress bar starts visible until a
		/// show-progress event hides it.
		/// </summary>
		private Visibility _statusVisibility;
		public Visibility StatusVisibility
		{
			get { return _statusVisibility; }
			set { _statusVisibility = value; OnPropertyChanged("StatusVisibility"); }
		}

		private int _progressData;
		public int ProgressData
		{
			get { return _progressData; }
			set { _progressData = value; OnPropertyChanged("ProgressData"); }
		}
		public StatusBarViewModel()
		{
			// A handler is subscribed only if the event doesn't already contain this delegate, so
			// the same handler isn't registered twice.
			if (!EventAggregatorRepository.EventAggregator.GetEvent<StatusContentEvent>().Contains(OnStatusContentEvent))
			{
				SubscribeContentEvent();
			}
			if (!EventAggregatorRepository.EventAggregator.GetEvent<StatusProgressEvent>().Contains(OnStatusProgressEvent))
			{
				SubscribeProgressEvent();
			}
			if (!EventAggregatorRepository.EventAggregator.GetEvent<StatusShowProgressEvent>().Contains(OnStatusShowProgressEvent))
			{
				SubscribeShowProgressEvent();
			}
			// This runs after the subscriptions, so the text is "Ready!" until the first content
			// event arrives.
			StatusContent = "Ready!";
		}

		#region StatusShowProgressEvent

		private void SubscribeShowProgressEvent()
		{
			EventAggregatorRepository.EventAggregator.GetEvent<StatusShowProgressEvent>().Subscribe(OnStatusShowProgressEvent);
		}
		private void OnStatusShowProgressEvent(StatusShowProgressEventData eventData)
		{
			// A true flag maps to Visible and a false flag maps to Hidden rather than Collapsed,
			// so the bar keeps its layout space while it is hidden.
			StatusVisibility = eventData.ShouldShowProgressBar ? Visibility.Visible : Visibility.Hidden;
		}

		#endregion

		#region StatusContentEvent

		private void SubscribeContentEvent()
		{
			EventAggregatorRepository.EventAggregator.GetEvent<StatusContentEvent>().Subscribe(OnStatusContentEvent);
		}
		private void UnSubscribeContentEvent()
		{
			EventAggregatorRepository.EventAggregator.GetEvent<StatusContentEvent>().Unsubscribe(OnStatusContentEvent);
		}
		public void OnStatusContentEvent(StatusContentEventData eventData)
		{
			StatusContent = eventData.Content;
		}

		#endregion

		#region StatusProgressEvent

		private void SubscribeProgressEvent()
		{
			EventAggregatorRepository.EventAggregator.GetEvent<StatusProgressEvent>().Subscribe(OnStatusProgressEvent);
		}
		private void UnSubscribeProgressEvent()
		{
			EventAggregatorRepository.EventAggregator.GetEvent<StatusProgressEvent>().Unsubscribe(OnStatusProgressEvent);
		}
		public void OnStatusProgressEvent(StatusProgressEventData eventData)
		{
			// Only Hidden is promoted here. For example, after a hide event, a progress event
			// carrying 40 sets Visible and then ProgressData becomes 40.
			if (StatusVisibility == Visibility.Hidden)
			{
				StatusVisibility = Visibility.Visible;
			}
			ProgressData = eventData.Progress;
		}

		#endregion
	}
}
