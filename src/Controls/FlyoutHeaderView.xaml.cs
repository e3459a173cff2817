/*
 * Code-behind for a content view whose XAML layout is compiled at build time and built when the
 * view is constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class FlyoutHeaderView : ContentView
    {
        public FlyoutHeaderView()
        {
            InitializeComponent();
        }
    }
}
