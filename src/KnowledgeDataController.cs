/*
 * JSON endpoints over ClassAndFile, plus an Index view. They list class info, list files for a
 * data code, increment a file's browse count, and return a file record together with its rendered
 * HTML. GetFileInfo picks one of two FileConvert sources for that HTML, chosen by the record's
 * FileCode, FileName and FormatType. Empty Data signals both a missing id and an unknown record.
 */
using RWKD_BLL;
using RWKD_Entity;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace RWKD.Controllers
{
    public class KnowledgeDataController : Controller
    {
        // GET: KnowledgeData
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult GetSXGFClassInfo()
        {
            List<KnowledgeClassInfo> list = new ClassAndFile().GetSXGFClassInfo();
            return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = list }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// When the query omits them, top defaults to 10 and isRand to false; both are passed
        /// through unchanged.
        /// </summary>
        public ActionResult GetDataCodeFileInfo(string dc, int top = 10,bool isRand=false)
        {
            List<KnowledgeFileInfo> list = new ClassAndFile().GetDataCodeFileInfo(dc, top, isRand);
            return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = list }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult AddFileBrowserCount(string fid)
        {
            bool b = new ClassAndFile().AddFileBrowseCount(fid);
            return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = b }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetFileInfo()
        {
            string fileId = Request.QueryString["id"];
            if (string.IsNullOrEmpty(fileId))
            {
                return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = "" }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                BaseFileInfo fileInfo = new ClassAndFile().GetFileInfo(fileId);
                // An unknown id gives the same empty-string Data as a missing one.
                if (fileInfo == null)
                {
                    return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = "" }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    string html = string.Empty;
                    // The xml path needs an empty FileCode, a non-blank FileName and a FormatType
                    // containing "xml" in any case. For example, FileCode "", FileName "abc" and
                    // FormatType "XML" lead to GetCNKIHtml("abc.xml"). Any other record goes to
                    // the uploaded-file converter.
                    if (string.IsNullOrWhiteSpace(fileInfo.FileCode) && !string.IsNullOrWhiteSpace(fileInfo.FileName) && fileInfo.FormatType.ToLower().IndexOf("xml")>=0)
                    {
                        html = GetCNKIHtml(fileInfo.FileName + ".xml");
                    }
                    else {  html = GetUploadWordHtml(fileInfo.FileCode); }
                    // Data bundles the record and its HTML in one anonymous object.
                    return Json(
                            new AjaxRequestResult
                            {
                                Code = HttpStatusCode.OK,
                                Data = new { FileInfo = fileInfo, Html = html }
                            }, JsonRequestBehavior.AllowGet);
                }
            }

        }

        private string GetUploadWordHtml(string fileCode)
        {
            // The PictureURL app setting is passed as the custom URL argument of the conversion.
            return new FileConvert().GetHfsFragmentationFileWithCustomUrl(fileCode, ConfigurationManager.AppSettings["PictureURL"]);
        }

        private string GetCNKIHtml(string fileName)
        {
            return new FileConvert().GetCNKIPaperContent(fileName);
        }



    }
}
