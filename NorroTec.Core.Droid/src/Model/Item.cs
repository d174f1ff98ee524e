/*
 * Plain pair of a numeric id and a description text.
 */
namespace NorroTec.Core.Model
{
    public class Item
    {
        public int Id { get; set; }

        public string Description { get; set; }
    }
}
