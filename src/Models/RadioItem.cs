/*
 * Pairs a display Name with an integer ID for one choice in a radio-style list.
 */
namespace ZalriTix.Models
{
    public class RadioItem
    {
        public string Name { get; set; }
        public int ID { get; set; }
    }
}
