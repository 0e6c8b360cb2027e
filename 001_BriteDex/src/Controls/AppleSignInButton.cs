using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// The Sign in with Apple button, styled by ButtonStyle.
    /// </summary>
    public class AppleSignInButton : Button
    {
        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(nameof(ButtonStyle), typeof(AppleSignInButtonStyle), typeof(AppleSignInButton), AppleSignInButtonStyle.Black,
            propertyChanged: (bindable, oldValue, newValue) => ((AppleSignInButton)bindable).SetStyle());

        public AppleSignInButton()
        {
            SetStyle();
        }

        public AppleSignInButtonStyle ButtonStyle
        {
            get { return (AppleSignInButtonStyle)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        void SetStyle()
        {
            bool black = ButtonStyle == AppleSignInButtonStyle.Black;
            BackgroundColor = black ? Color.Black : Color.White;
            TextColor = black ? Color.White : Color.Black;
            BorderColor = ButtonStyle == AppleSignInButtonStyle.WhiteOutline ? Color.Black : Color.Transparent;
            BorderWidth = ButtonStyle == AppleSignInButtonStyle.WhiteOutline ? 1 : 0;
        }
    }
}
