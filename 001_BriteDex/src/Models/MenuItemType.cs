/*
 * Enumerates the menu item types, numbered implicitly starting with Traffic as 0.
 */
namespace BriteDex.Models
{
    public enum MenuItemType
    {
        Traffic,
        Territory,
        Security,
        Tariffes,
        Faqs,
        Contacts,
        Forecasts,
        Subscription
    }
}
