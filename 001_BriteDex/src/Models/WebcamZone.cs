/*
 * Holds the Webcam sets for it and fr, from Setting.webcams.
 */
namespace BriteDex.Models
{
    public class WebcamZone
    {
        public Webcam it { get; set; }
        public Webcam fr { get; set; }
    }
}
