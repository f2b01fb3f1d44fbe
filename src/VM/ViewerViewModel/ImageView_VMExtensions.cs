namespace VM.ViewerViewModel
{
    using System.Windows;

    public static class ImageView_VMExtensions
    {
        /// <summary>
        /// A touch gesture: zoom about its origin, then move by its translation.
        /// </summary>
        public static void ApplyZoomPan(this ImageView_VM _view_model, double _scale, Point _origin, Vector _translation)
        {
            _view_model.ApplyZoomPan(_scale, _origin.X, _origin.Y, _translation.X, _translation.Y);
        }
    }
}
