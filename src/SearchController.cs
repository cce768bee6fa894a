/*
 * Handles keyword searches: Index renders the search page, and SearchFile returns matching file
 * records with a total count as JSON. Both read the "kw" query value and pass it through
 * CheckParams, which rejects text containing certain characters. Index redirects away on an empty
 * or rejected keyword, while SearchFile returns its plain view instead of JSON.
 */
using RWKD_BLL;
using RWKD_Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
namespace RWKD.Controllers
{
    public class SearchController : Controller
    {
        // GET: Search
        public ActionResult Index()
        {
            if (string.IsNullOrEmpty(Request.QueryString["kw"]) || !CheckParams(Request.QueryString["kw"]))
            {
                Response.Redirect("https://portal.example");
            }
            ViewBag.ShowAD = true;
            return View();
        }
        public ActionResult SearchFile()
        {
            string kw = Request.QueryString["kw"];
            int count = 0;
            if (string.IsNullOrEmpty(kw) || !CheckParams(Request.QueryString["kw"]))
            {
                return View();
            }
            // Convert.ToInt32 turns a missing "pi" or "pc" into 0 and throws FormatException on
            // non-numeric text; both values go unchanged to SearchFileInfo.
            int pi = Convert.ToInt32(Request.QueryString["pi"]);
            int pc = Convert.ToInt32(Request.QueryString["pc"]);
            // SearchFileInfo fills count through the out parameter alongside the returned list,
            // and both are wrapped under Data with an OK code.
            List<KnowledgeFileInfo> info = new ClassAndFile().SearchFileInfo(kw, pi, pc, out count);

            return Json(new AjaxRequestResult { Code = HttpStatusCode.OK, Data = new { list = info, count = count } }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 參數檢查方法（防止SQL注入）
        /// </summary>
        /// <param name="args">動態參數</param>
        /// <returns></returns>
        private bool CheckParams(params object[] args)
        {
            //參數黑名單
            string[] BlackList = new string[] { "=", "'" };
            if ((BlackList != null) && (BlackList.Length > 0))
            //過慮黑名單
            {
                // The loop joins the list into one character class: for { "=", "'" } the pattern
                // becomes ".*[%=|'].*", so any string containing %, =, | or ' matches.
                string strFilter = ".*[%";
                for (int i = 0; i < BlackList.Length - 1; i++)
                {
                    strFilter += (BlackList[i] + "|");
                }
                strFilter += (BlackList[BlackList.Length - 1] + "].*");
                // Strings are tested directly, and only string elements of a collection are
                // tested, one level deep. Other values pass, and the first match returns false.
                foreach (object o in args)
                {
                    if (o is string)
                    {
                        if (new System.Text.RegularExpressions.Regex(strFilter).Matches(o.ToString()).Count > 0)
                        {
                            return false;
                        }
                    }
                    else if (o is ICollection)
                    {
                        foreach (object o2 in (ICollection)o)
                        {
                            if ((o2 is string) && new System.Text.RegularExpressions.Regex(strFilter).Matches(o2.ToString()).Count > 0)
                            {
                                return false;
                            }
                        }
                    }

                }
            }

            // Reached when nothing matched, including when args is empty.
            return true;
        }
    }
}
