/*
 * Holds only a description text and has no behaviour.
 */
namespace NorroTec.Core.Model
{
    public class ItemInformation
    {
        public string Description { get; set; }
    }
}
