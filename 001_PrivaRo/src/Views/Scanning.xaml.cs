/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML.
 */
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrivaRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Scanning : ContentPage
	{
		public Scanning()
		{
			// Builds the XAML-defined controls before any code can reference them.
			InitializeComponent();
		}
	}
}
