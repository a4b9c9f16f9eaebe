/*
 * Plain data item with an image resource name, a text and an optional description; the
 * two-argument constructor leaves the description null.
 */
namespace SMI2
{
    public class StatusOperationItem
    {
        public string ImageRes { get; set; }

        public string Text { get; set; }

        public string Description { get; set; }

        public StatusOperationItem(string imageRes, string text) : this(imageRes, text, null) {}

        public StatusOperationItem(string imageRes, string text, string description)
        {
            ImageRes = imageRes;
            Text = text;
            Description = description;
        }
    }
}
