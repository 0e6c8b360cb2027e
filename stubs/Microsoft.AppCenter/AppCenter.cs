// Stand-in for Microsoft.AppCenter (+ .Analytics, .Crashes): records the calls and sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static List<string> Calls { get; } = new List<string>();

        public static void Start(string appSecret, params Type[] services)
        {
            Calls.Add("Start " + appSecret + " " + string.Join(",", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Calls.Add("TrackEvent " + name + (properties == null ? "" : " " + string.Join(",", properties.Select(p => p.Key + "=" + p.Value))));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
