using System.Windows;
using System.Windows.Controls;


namespace Telvivel.ResourceDictionaries
{
	public partial class WorkingAreaUserControl : UserControl
	{
		public WorkingAreaUserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Switches the working area to the given view model. A different previous view model is
		/// released first, then bindings are cleared, the frame slider range is set and everything
		/// is rebound.
		/// </summary>
		public void Reset( VM.ViewerViewModel.ImageView_VM _view_model, DM.IIsolineSetupDM _isoline_setup )
		{
			// The old VM still does not have a chance to handle events unrelated to mouse.
			// Especially the IsVisible event. Although we want that this old VM would set
			// its ActiveImageView to default active/old one.
			if ( ViewControl.DataContext != _view_model )
			{
				var view_model = ViewControl.DataContext as VM.ViewerViewModel.ImageView_VM;
				if ( view_model != null )
				{
					var release_cmd = new VM.Commands.ReleaseWAViewModelCommand( view_model );
					release_cmd.Execute( null );
				}
			}

      if( _view_model?.FrameSliderPosition != null )
      {
          // Bindings are cleared before Minimum and Maximum change, so the range change does not
          // act on the previous view model.
          ViewControl.DataContext = null;
          ViewControl.LiveIsoline = null;
          Tools.DataContext = null;
          ViewControl.FrameSlider.Slider.Minimum = _view_model.FrameSliderPosition.MinPosition;
          ViewControl.FrameSlider.Slider.Maximum = _view_model.FrameSliderPosition.MaxPosition;
      }
      if( ViewControl.DataContext != _view_model )
      {
          DataContext = _view_model;
          ViewControl.DataContext = _view_model;
          if( this.DataContext != null )
          {
              var app = Application.Current as App;
              ViewControl.LiveIsoline = _isoline_setup != null ? _isoline_setup.LiveIsoline : null;
              // The tools view model and tools manager are looked up per view model from the App.
              Tools.DataContext = app.GetTools_VM( _view_model );
              ViewControl.ToolsManager = app.GetToolsManager( _view_model );

                        }
      }

			// Reset View Port Size
			ViewControl.Reset();
		}
	}
}
