/*
 * Holds one area entry from the area-list reply; GetAreaList maps its code and names into an Area.
 */
namespace MITEVEX.TerminalServices.Models
{
    public class HttpResponseArea
    {
        public string areaCode { get; set; }
        public string areaName { get; set; }
        public string areaCname { get; set; }
        public string pAreaCode { get; set; }
        public string serverAddress { get; set; }
    }
}
