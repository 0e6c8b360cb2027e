/*
 * Holds a popup's title and slug, carried in Setting.popup.
 */
namespace BriteDex.Models
{
    public class Popup
    {
        public string title { get; set; }
        public string slug { get; set; }
    }
}
