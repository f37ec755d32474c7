/*
 * Plain pair of a display name and a web URL for one audio item.
 */
namespace elteNia.model
{
    public class AudioOnWeb
    {
        public string name { get; set; }
        public string url { get; set; }
    }
}
