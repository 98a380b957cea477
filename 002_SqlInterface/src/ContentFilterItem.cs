/*
 * Holds one content filter record as four settable properties: id, title, login name and password
 * hash.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SqlInterface
{
    public class ContentFilterItem
    {
        public int FilterId { get; set; }
        public string Title { get; set; }
        public string LoginName { get; set; }
        public string PasswordHash { get; set; }
    }
}
