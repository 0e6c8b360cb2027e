/*
 * A Button subclass that adds one bindable ButtonStyle property, so the style can be set from XAML
 * or by a binding.
 */
using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// The Sign in with Apple button, styled by ButtonStyle.
    /// </summary>
    public class AppleSignInButton : Button
    {
        /// <summary>
        /// When never set, ButtonStyle reads as Black, the default given here.
        /// </summary>
        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(nameof(ButtonStyle), typeof(AppleSignInButtonStyle), typeof(AppleSignInButton), AppleSignInButtonStyle.Black);

        public AppleSignInButtonStyle ButtonStyle
        {
            get { return (AppleSignInButtonStyle)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }
    }
}
