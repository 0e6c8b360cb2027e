using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// A Button whose Android renderer sets the text size in sp.
    /// </summary>
    public class CustomButtonFontSize : Button
    {
    }
}
