/*
 * Holds a country's three webcams, pedaggio, portale and area, each with a text field, an image
 * and a datetime string in parallel fields.
 */
namespace BriteDex.Models
{
    public class Webcam
    {
        public string pedaggio { get; set; }
        public string portale { get; set; }
        public string area { get; set; }
        public string pedaggioImage { get; set; }
        public string portaleImage { get; set; }
        public string areaImage { get; set; }
        public string pedaggioDatetime { get; set; }
        public string portaleDatetime { get; set; }
        public string areaDatetime { get; set; }
    }
}
