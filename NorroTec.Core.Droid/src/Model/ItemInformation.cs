/*
 * Holds a single description text with no other state.
 */
namespace NorroTec.Core.Model
{
    public class ItemInformation
    {
        public string Description { get; set; }
    }
}
