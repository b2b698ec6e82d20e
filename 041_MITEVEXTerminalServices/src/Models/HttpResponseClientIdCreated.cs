/*
 * Reply to a client-ID creation request; CreateClientID treats resultFlag "1" as success and
 * prefers these area fields over the requested area's.
 */
namespace MITEVEX.TerminalServices.Models
{
    public class HttpResponseClientIdCreated
    {
        public string resultFlag { get; set; }
        public string clientId { get; set; }
        public string areaCode { get; set; }
        public string areaName { get; set; }
        public string areaCname { get; set; }
        public string serverAddress { get; set; }
    }
}
