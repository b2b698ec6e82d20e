/*
 * Reply to a set-favorites request; SetFavorites returns its resultFlag.
 */
namespace MITEVEX.TerminalServices.Models
{
    public class HttpResponseAddFavorite
    {
        public string resultFlag { get; set; }
    }
}
