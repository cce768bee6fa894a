/*
 * Plain data carriers. BaseFileInfo and KnowledgeClassInfo properties are filled by name from
 * FileInfo and KnowledgeClass query columns, and AjaxRequestResult pairs an HTTP status code with
 * any payload.
 */
using System.Net;

namespace RWKD_Entity
{
    public class AjaxRequestResult
    {
        public HttpStatusCode Code { get; set; }
        public object Data { get; set; }
    }

    public class BaseFileInfo
    {
        public long Id { get; set; }
        public string FileName { get; set; }
        public string FormatType { get; set; }
        public string FileCode { get; set; }
        public string DataCode { get; set; }
        public long BrowseCount { get; set; }
    }

    public class KnowledgeFileInfo : BaseFileInfo
    {
    }

    public class KnowledgeClassInfo
    {
        public string DataCode { get; set; }
        public string ClassName { get; set; }
    }
}
