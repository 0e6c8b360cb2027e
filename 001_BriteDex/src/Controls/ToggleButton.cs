using System;
using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// A button that stays on or off; a click flips it and Toggled tells of each change.
    /// </summary>
    public class ToggleButton : Button
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(ToggleButton), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).Toggled?.Invoke(bindable, new ToggledEventArgs((bool)newValue)));

        public event EventHandler<ToggledEventArgs> Toggled;

        public ToggleButton()
        {
            Clicked += (sender, e) => IsToggled = !IsToggled;
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }
    }
}
