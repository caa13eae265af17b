/*
 * Declares fetching documents for an article number, category and language, and the document
 * categories.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlvoRia.Services.ValviMexWebsiteApiService
{
    public enum DocumentCategory
    {
        /// <summary>
        /// Display pairs each category with a string, and GetDocuments takes the category as a
        /// string.
        /// </summary>
        [Display("manualer")]
        Manual,

        [Display("certifikat")]
        Certificate
    }

    public interface IValviMexWebsiteApi
    {
        Task<IEnumerable<DocumentInfo>> GetDocuments(string articleNumber, string category, string language);
    }
}
