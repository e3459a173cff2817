// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package, which NuGet doesn't serve: a video
// view with no renderer. It keeps its source and fill mode and plays nothing.
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer), null);

        public static readonly BindableProperty FillModeProperty =
            BindableProperty.Create(nameof(FillMode), typeof(FillMode), typeof(VideoPlayer), FillMode.ResizeAspect);

        /// <summary>The video's address, as the XAML gives it.</summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public FillMode FillMode
        {
            get => (FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }
    }

    public enum FillMode
    {
        ResizeAspect,
        ResizeAspectFill,
    }
}
