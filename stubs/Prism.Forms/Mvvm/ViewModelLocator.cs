// Stand-in for Prism.Mvvm.ViewModelLocator (Prism 6): the AutowireViewModel attached property.
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// Holds the attached property that gives a page its view model when set to true.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            return (bool?)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((newValue as bool?) == true)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable);
        }
    }
}
