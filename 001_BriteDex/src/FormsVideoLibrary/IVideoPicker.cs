using System;
using System.Threading.Tasks;

namespace FormsVideoLibrary
{
    /// <summary>
    /// Platform-specific picker for a video file.
    /// </summary>
    public interface IVideoPicker
    {
        /// <summary>
        /// Display the platform native UI for video selection and return the selected Video File Path.
        /// </summary>
        /// <returns>File Path String of the Selected Video</returns>
        Task<string> GetVideoFileAsync();
    }
}
