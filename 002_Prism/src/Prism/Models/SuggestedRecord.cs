namespace Prism.Models
{
    /// <summary>
    /// A record the service suggests to the user; its categories give the biller category.
    /// </summary>
    public class SuggestedRecord
    {
        public RecordCategories Categories { get; set; }

        public RecordCategories2 Categories2 { get; set; }
    }
}
