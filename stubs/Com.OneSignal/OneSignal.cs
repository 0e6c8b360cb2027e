// Stand-in for the OneSignal push SDK: records the set-up calls and does nothing else.
using System.Collections.Generic;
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

        public static List<string> Calls { get; } = new List<string>();

        public OneSignal StartInit(string appId)
        {
            Calls.Add("StartInit " + appId);
            return this;
        }

        public OneSignal InFocusDisplaying(OSInFocusDisplayOption display)
        {
            Calls.Add("InFocusDisplaying " + display);
            return this;
        }

        public void EndInit() => Calls.Add("EndInit");
    }
}
