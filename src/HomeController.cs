/*
 * An MVC controller that serves pages and JSON endpoints for file records. The page actions only
 * set view flags: ShowAD controls ad display and IsAdmin comes from configuration. The JSON
 * actions look up records through ClassAndFile, store an uploaded file through FileManageService
 * and return its new file code, or save a code onto an existing record. Every JSON reply reports
 * HttpStatusCode.OK, so callers must inspect Data to tell an empty result from a real one.
 */
using System;
using System.Configuration;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.IO;
using RWKD_Entity;
using RWKD_BLL;

namespace RWKD.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            // True only when the IsAdmin app setting is exactly "1"; a missing setting compares as
            // null and gives false.
            ViewBag.IsAdmin = ConfigurationManager.AppSettings["IsAdmin"] == "1";
            ViewBag.ShowAD = true;
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.ShowAD = false;
            ViewBag.Message = "Your contact page.";

            return View();
        }

        public ActionResult Detail()
        {
            ViewBag.ShowAD = false;
            return View();
        }

        public ActionResult VideoDetail()
        {
            ViewBag.ShowAD = false;
            return View();
        }

        public ActionResult GetVideoInfo()
        {
            string fileId = Request.QueryString["id"];
            // A missing or empty id is not an error: the reply is OK with Data set to an empty
            // string.
            if (string.IsNullOrEmpty(fileId))
            {
                return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = "" }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                BaseFileInfo fileInfo = new ClassAndFile().GetFileInfo(fileId);
                return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = fileInfo }, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public ActionResult UploadFile(string name, string fid)
        {
            BaseFileInfo fileInfo = new ClassAndFile().GetFileInfo(fid);
            // Only the first file in the request is read.
            HttpPostedFileBase file = Request.Files[0];
            string fileCode = "";
            using (Stream fileStream = file.InputStream)
            {
                FileManageService fileManageService = new FileManageService();
                // The buffer is sized to the whole stream, so the entire upload is held in memory;
                // the position is reset to 0 so reading starts at the beginning.
                Byte[] theDataArray = new Byte[fileStream.Length];
                fileStream.Position = 0;
                fileStream.Read(theDataArray, 0, theDataArray.Length);

                // Path.GetFileName strips any client-side directory, so only the bare name is
                // stored; the FileCode of the upload result becomes the reply's Data.
                fileCode = fileManageService.Upload(theDataArray, System.IO.Path.GetFileName(file.FileName), "ZK-700").FileCode;
            }

            return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = fileCode }, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Unlike UploadFile, this action also requires a valid anti-forgery token.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateFileCode(string fid, string fc)
        {
            if (string.IsNullOrEmpty(fid))
            {
                return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = "" }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                ClassAndFile classAndFile = new ClassAndFile();
                BaseFileInfo fileInfo = classAndFile.GetFileInfo(fid);

                // The record is loaded by fid first, then passed with the new code fc; the boolean
                // outcome is returned as Data.
                bool result = classAndFile.UpdateFileCode(fileInfo, fc);
                return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = result }, JsonRequestBehavior.AllowGet);
            }

        }
    }
}
