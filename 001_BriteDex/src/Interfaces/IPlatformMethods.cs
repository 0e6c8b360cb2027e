/*
 * Platform-specific hook that returns a thumbnail ImageSource for a URL and the given usecond
 * value.
 */
using Xamarin.Forms;

namespace BriteDex.Interfaces
{
    public interface IPlatformMethods
    {
        ImageSource GenerateThumbImage(string url, long usecond);
    }
}
