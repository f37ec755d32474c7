/*
 * Holds seven string properties for a synthesis request, among them sign, volume, speed, content
 * and md5Content, with no checking here.
 */
namespace dub.tool
{
    class SynthParamter
    {
        public string ts { get; set; }
        public string sign { get; set; }
        public string vid { get; set; }
        public string volume { get; set; }
        public string speed { get; set; }
        public string content { get; set; }
        public string md5Content { get; set; }
    }
}
