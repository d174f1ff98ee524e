/*
 * Pairs an integer Id with a Description text and has no behaviour.
 */
namespace NorroTec.Core.Model
{
    public class Item
    {
        public int Id { get; set; }                
        public string Description { get; set; }        
    }
}
