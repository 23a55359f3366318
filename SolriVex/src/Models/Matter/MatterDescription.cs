/*
 * A serializable pairing of a matter number with its description text.
 */
namespace SolriVex.Models.Matter
{
    [System.Serializable]
    public class MatterDescription
    {
        public int MatterNo { get; set; }
        public string Description { get; set; }
    }
}
