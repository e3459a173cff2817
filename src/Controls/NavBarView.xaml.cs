/*
 * Code-behind for a content view that has no logic of its own; its compiled XAML supplies the
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Applicacion.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class NavBarView : ContentView
    {
       
        public NavBarView()
        {
            // Builds the XAML-defined children, so any named elements are usable only after this
            // call.
            InitializeComponent();
        }

    }
}
