/*
 * Contract for reading the operating system's light or dark theme, either synchronously or
 * asynchronously.
 */
using System.Threading.Tasks;

namespace BriteDex.Classes
{
    public interface IEnvironment
    {
        Theme GetOperatingSystemTheme();

        Task<Theme> GetOperatingSystemThemeAsync();
    }

    public enum Theme
    {
        Light,
        Dark,
    }
}
