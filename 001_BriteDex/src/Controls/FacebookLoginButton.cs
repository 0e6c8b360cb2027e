/*
 * Declares the shared Facebook login view: three bindable ICommand properties for the login
 * outcomes, and plain CustomText and Logout members that the platform renderer reads or fills.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriteDex
{
    /// <summary>
    /// The Facebook login button. Its platform renderer runs the login, calls OnSuccess with the
    /// access token (or OnError / OnCancel) and fills in Logout.
    /// </summary>
    public class FacebookLoginButton : View
    {
        /// <summary>
        /// No default value is given, so each command stays null until set; the Android renderer
        /// calls them with ?. and skips a null one.
        /// </summary>
        public static readonly BindableProperty OnSuccessProperty = BindableProperty.Create(nameof(OnSuccess), typeof(ICommand), typeof(FacebookLoginButton));
        public static readonly BindableProperty OnErrorProperty = BindableProperty.Create(nameof(OnError), typeof(ICommand), typeof(FacebookLoginButton));
        public static readonly BindableProperty OnCancelProperty = BindableProperty.Create(nameof(OnCancel), typeof(ICommand), typeof(FacebookLoginButton));

        /// <summary>
        /// Not bindable: the renderer copies it to the native button when an element is attached,
        /// so later changes are not shown.
        /// </summary>
        public string CustomText { get; set; }

        public Action Logout { get; set; }

        public ICommand OnSuccess
        {
            get { return (ICommand)GetValue(OnSuccessProperty); }
            set { SetValue(OnSuccessProperty, value); }
        }

        public ICommand OnError
        {
            get { return (ICommand)GetValue(OnErrorProperty); }
            set { SetValue(OnErrorProperty, value); }
        }

        public ICommand OnCancel
        {
            get { return (ICommand)GetValue(OnCancelProperty); }
            set { SetValue(OnCancelProperty, value); }
        }
    }
}
