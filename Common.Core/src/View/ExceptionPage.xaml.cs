/*
 * Page shown modally after an exception; its repeat event handler closes it by popping the modal
 * stack, so the page must have been pushed with a modal push.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Core.Properties;
using Common.Core.ViewModel;

namespace Common.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExceptionPage : ExceptionPageXaml
    {
        public ExceptionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses async void because event handlers must return void.
        /// </summary>
        async void repeat(object sender, EventArgs args) {
            await Navigation.PopModalAsync();
        }
    }

    public class ExceptionPageXaml: MainBaseContentPage
    {}
}
