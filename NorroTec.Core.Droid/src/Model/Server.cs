/*
 * Groups the string settings of one server: Id, Pin, Http, Https and Instance.
 */
namespace NorroTec.Core.Model
{
    public class Server
    {
        public string Id { get; set; }
        public string Pin { get; set; }
        public string Http { get; set; }
        public string Https { get; set; }
        public string Instance { get; set; }
    }
}
