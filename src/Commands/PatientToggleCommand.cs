/*
 * Slides between the gallery's patient list and a single patient page. With no current patient,
 * the command collapses the page's all-data expander and makes the passed patient current. It then
 * shows the page and animates the list out to the left while the page enters from the right; when
 * the page animation ends, the list is collapsed. With a current patient, the list is shown and
 * slides back while the page leaves. When the list animation ends, the current patient is cleared
 * and the page is collapsed.
 */
namespace Telvivel.Commands
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using Telvivel;

	internal class PatientToggleCommand : ICommand
	{
		/// <summary>
		/// Cached on first use by the MainWindow property.
		/// </summary>
		private MainWindow mMainWindow;

		public PatientToggleCommand()
		{ }

		#region ICommand

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object _parameter)
		{
			return true;
		}

		public void Execute(object _parameter)
		{
			var gallery_view_control = MainWindow.GalleryViewControl;
			var gvm = gallery_view_control.DataContext as VM.GalleryViewModel;

			var patient_list = gallery_view_control?.GetControl("NewViewListBox");
			var patient_page = gallery_view_control?.GetControl("PatientPage");
			if (patient_list == null || patient_page == null) return;

			// Both animations share this length in seconds, so the list and the page move
			// together.
			var anim_duration = 0.3;

			if (gvm.CurrentPatient == null)
			{
				CollapseAllData(patient_page);

				VM.NewViewModel.PatientVM patient = _parameter as VM.NewViewModel.PatientVM;
				gvm.CurrentPatient = patient;

				patient_page.Visibility = Visibility.Visible;
				DoubleAnimation list_animation = new DoubleAnimation();
				list_animation.From = 0;
				// For a list 400 wide, the list moves from 0 to -400 while the page moves from 400
				// to 0, so the page slides into the list's place.
				list_animation.To = -patient_list.ActualWidth;
				list_animation.Duration = TimeSpan.FromSeconds(anim_duration);

				DoubleAnimation page_animation = new DoubleAnimation();
				page_animation.From = patient_list.ActualWidth;
				page_animation.To = 0;
				page_animation.Duration = TimeSpan.FromSeconds(anim_duration);
				// The list is collapsed only after the slide ends, so it stays visible while it
				// moves.
				page_animation.Completed += ShowPageAnimationCompleted;

				patient_list.RenderTransform.BeginAnimation(TranslateTransform.XProperty, list_animation);
				patient_page.RenderTransform.BeginAnimation(TranslateTransform.XProperty, page_animation);
			}
			else
			{
				patient_list.Visibility = Visibility.Visible;
				// The collapsed list has no width until it is laid out again.
				patient_list.UpdateLayout();
				DoubleAnimation list_animation = new DoubleAnimation();
				list_animation.From = -patient_list.ActualWidth;
				list_animation.To = 0;
				list_animation.Duration = TimeSpan.FromSeconds(anim_duration);

				DoubleAnimation page_animation = new DoubleAnimation();
				page_animation.From = 0;
				page_animation.To = patient_list.ActualWidth;
				page_animation.Duration = TimeSpan.FromSeconds(anim_duration);
				// Here the completion hook is on the list animation, so the patient stays current
				// until the list is back in place.
				list_animation.Completed += ShowListAnimationCompleted;

				patient_list.RenderTransform.BeginAnimation(TranslateTransform.XProperty, list_animation);
				patient_page.RenderTransform.BeginAnimation(TranslateTransform.XProperty, page_animation);
			}
		}

		#endregion
		#region Private Methodss
		
		private void ShowPageAnimationCompleted(object _sender, EventArgs _e)
		{
			// Unsubscribing ties each handler to a single run of the command.
			if (_sender is DoubleAnimation) (_sender as DoubleAnimation).Completed -= ShowPageAnimationCompleted;

			(MainWindow.GalleryViewControl?.GetControl("NewViewListBox")).Visibility = Visibility.Collapsed;
		}

		private void ShowListAnimationCompleted(object _sender, EventArgs _e)
		{
			if (_sender is DoubleAnimation) (_sender as DoubleAnimation).Completed -= ShowListAnimationCompleted;
			var gallery_view_control = MainWindow.GalleryViewControl;
			var gvm = gallery_view_control.DataContext as VM.GalleryViewModel;

			var patient_page = gallery_view_control?.GetControl("PatientPage");
			gvm.CurrentPatient = null;
			patient_page.Visibility = Visibility.Collapsed;
		}

		#endregion
		#region Private Properties

		MainWindow MainWindow
		{
			get
			{
				if (mMainWindow == null) mMainWindow = Application.Current.MainWindow as MainWindow;
				return mMainWindow;
			}
		}

		#endregion
		#region Private Methods

		private void CollapseAllData(Control _all_data_control)
		{
			var expander = FindElementByName<Expander>(_all_data_control, "all_data_expander");
			if (expander != null) expander.IsExpanded = false;
		}

		/// <summary>
		/// Searches the visual tree depth first and returns the first element of type T with the
		/// given name, or null. A child's whole subtree is searched before its later siblings.
		/// </summary>
		private T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
		{
			T child = null;
			var count = VisualTreeHelper.GetChildrenCount(element);
			for (int i = 0; i < count; i++)
			{
				FrameworkElement ui_element = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

				if (ui_element != null)
				{
					if ((ui_element is T) && ui_element.Name.Equals(sChildName))
					{
						child = (T)ui_element;
						break;
					}

					child = FindElementByName<T>(ui_element, sChildName);

					if (child != null) break;
				}
			}

			return child;
		}

		#endregion
	}
}
