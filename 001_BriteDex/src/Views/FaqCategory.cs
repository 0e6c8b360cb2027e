/*
 * Plain data holder with an integer Id, and Number and Title as strings.
 */
namespace BriteDex.Views
{
    public class FaqCategory
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Title { get; set; }
    }
}
