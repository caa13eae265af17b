/*
 * Pairs a list of document entries with an article number, language and category; it holds data
 * only.
 */
using System.Collections.Generic;

namespace AlvoRia.Services.ValviMexWebsiteApiService
{
    public class RequestResultCache
    {
        public string ArticleNumber { get; set; }
        public string Language { get; set; }
        public string Category { get; set; }
        public List<DocumentInfo> DocumentInfos { get; set; }
    }
}
