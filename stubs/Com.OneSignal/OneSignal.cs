// Stand-in for the OneSignal push SDK: takes the set-up calls and does nothing else.
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public OneSignal StartInit(string appId) => this;

        public OneSignal InFocusDisplaying(OSInFocusDisplayOption display) => this;

        public void EndInit()
        {
        }
    }
}
