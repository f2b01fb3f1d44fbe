namespace VM.ViewerViewModel
{
    using System.Windows;

    public static class ImageView_VMExtensions
    {
        /// <summary>
        /// A touch gesture: zoom about its origin, then move the view by the translation, which is
        /// opposite to the fingers', so that the slice follows the fingers.
        /// </summary>
        public static void ApplyZoomPan(this ImageView_VM _view_model, double _scale, Point _origin, Vector _view_translation)
        {
            _view_model.ApplyZoomPan(_scale, _origin.X, _origin.Y, -_view_translation.X, -_view_translation.Y);
        }
    }
}
