/*
 * Handles data access and file handling for a store of knowledge files. ClassAndFile sends every
 * statement through Run, which opens a new SQLite connection from the "RWKD" connection string,
 * binds positional @p0, @p1… parameters and passes the open command to a delegate. Query adds
 * row-to-object mapping on top of Run. FileManageService saves uploaded bytes under a generated
 * name in the configured picture folder. FileConvert reads a stored Word file from that same
 * folder by that name, renders it as HTML and writes its embedded images into the folder too; CNKI
 * XML files are read from App_Data instead.
 */
using Mono.Data.Sqlite;
using RWKD_Entity;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace RWKD_BLL
{
    public class ClassAndFile
    {
        public List<KnowledgeClassInfo> GetSXGFClassInfo()
        {
            return Query<KnowledgeClassInfo>("SELECT * FROM KnowledgeClass ORDER BY DataCode");
        }

        public List<KnowledgeFileInfo> GetDataCodeFileInfo(string dc, int top, bool isRand)
        {
            return Query<KnowledgeFileInfo>("SELECT * FROM FileInfo WHERE DataCode = @p0 ORDER BY " + (isRand ? "RANDOM()" : "Id") + " LIMIT @p1", dc, top);
        }

        public bool AddFileBrowseCount(string fid)
        {
            // Returns true only when a row with that Id existed and was incremented; the increment
            // runs in SQL, so no earlier read is needed.
            return Run("UPDATE FileInfo SET BrowseCount = BrowseCount + 1 WHERE Id = @p0", new object[] { fid }, c => c.ExecuteNonQuery()) > 0;
        }

        public BaseFileInfo GetFileInfo(string id)
        {
            return Query<BaseFileInfo>("SELECT * FROM FileInfo WHERE Id = @p0", id).FirstOrDefault();
        }

        public bool UpdateFileCode(BaseFileInfo fileInfo, string fc)
        {
            // A null fileInfo short-circuits to false without opening a connection.
            return fileInfo != null && Run("UPDATE FileInfo SET FileCode = @p0 WHERE Id = @p1", new object[] { fc, fileInfo.Id }, c => c.ExecuteNonQuery()) > 0;
        }

        /// <summary>
        /// pi is 1-based: pi=3, pc=10 gives OFFSET 20 LIMIT 10, which is rows 21–30. count comes
        /// from a separate query and is the total number of name matches, not the page size.
        /// </summary>
        public List<KnowledgeFileInfo> SearchFileInfo(string kw, int pi, int pc, out int count)
        {
            count = Run("SELECT COUNT(*) FROM FileInfo WHERE instr(FileName, @p0) > 0", new object[] { kw }, c => Convert.ToInt32(c.ExecuteScalar()));
            return Query<KnowledgeFileInfo>("SELECT * FROM FileInfo WHERE instr(FileName, @p0) > 0 ORDER BY Id LIMIT @p1 OFFSET @p2", kw, pc, (pi - 1) * pc);
        }

        /// <summary>
        /// Each column name must match a property name of T. NULL columns are skipped, so the
        /// property keeps its default; other values are converted to the property's type, for
        /// example a SQLite integer to long.
        /// </summary>
        private List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            return Run(sql, args, c =>
            {
                List<T> list = new List<T>();
                using (SqliteDataReader reader = c.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (!reader.IsDBNull(i))
                            {
                                var property = typeof(T).GetProperty(reader.GetName(i));
                                property.SetValue(item, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                            }
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        private TResult Run<TResult>(string sql, object[] args, Func<SqliteCommand, TResult> run)
        {
            using (SqliteConnection connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["RWKD"].ConnectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                }
                connection.Open();
                return run(command);
            }
        }
    }

    public class FileManageService
    {
        public static string Folder
        {
            get { return HostingEnvironment.MapPath(ConfigurationManager.AppSettings["PictureURL"]); }
        }

        public BaseFileInfo Upload(byte[] data, string fileName, string systemCode)
        {
            // For example, "notes.docx" becomes 32 hex digits plus ".docx". The original name
            // survives only in the returned object, which has no Id set.
            string fileCode = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, fileCode), data);
            return new BaseFileInfo { FileName = fileName, FileCode = fileCode };
        }
    }

    public class FileConvert
    {
        public string GetCNKIPaperContent(string fileName)
        {
            StringBuilder html = new StringBuilder();
            // Every descendant element yields its own paragraph from only its direct text nodes. A
            // parent's text therefore comes before its children's, and elements holding only
            // whitespace produce nothing.
            foreach (XElement element in XDocument.Load(HostingEnvironment.MapPath("~/App_Data/CNKI/" + fileName)).Descendants())
            {
                string text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
                if (text != "")
                {
                    html.Append("<p>" + HttpUtility.HtmlEncode(text) + "</p>");
                }
            }
            return html.ToString();
        }

        public string GetHfsFragmentationFileWithCustomUrl(string fileCode, string customUrl)
        {
            string path = Path.Combine(FileManageService.Folder, fileCode ?? "");
            // An empty string, not null, signals a missing or unnamed file.
            if (string.IsNullOrEmpty(fileCode) || !File.Exists(path))
            {
                return "";
            }
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";
            XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            StringBuilder html = new StringBuilder();
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                // The relationships part maps each image's r:embed id to a path relative to word/.
                XDocument rels = XDocument.Load(zip.GetEntry("word/_rels/document.xml.rels").Open());
                foreach (XElement paragraph in XDocument.Load(zip.GetEntry("word/document.xml").Open()).Descendants(w + "p"))
                {
                    html.Append("<p>");
                    foreach (XElement element in paragraph.Descendants())
                    {
                        if (element.Name == w + "t")
                        {
                            html.Append(HttpUtility.HtmlEncode(element.Value));
                        }
                        else if (element.Name == a + "blip")
                        {
                            string target = rels.Root.Elements().First(e => (string)e.Attribute("Id") == (string)element.Attribute(r + "embed")).Attribute("Target").Value;
                            // For example, fileCode "abc.docx" with target "media/image1.png"
                            // yields "abc_image1.png". The prefix keeps images of different stored
                            // files apart, and extraction overwrites any earlier copy.
                            string picture = Path.GetFileNameWithoutExtension(fileCode) + "_" + Path.GetFileName(target);
                            zip.GetEntry("word/" + target).ExtractToFile(Path.Combine(FileManageService.Folder, picture), true);
                            // customUrl is prepended unchanged, so it must already end with
                            // whatever separator the URL needs.
                            html.Append("<img src=\"" + customUrl + picture + "\" />");
                        }
                    }
                    html.Append("</p>");
                }
            }
            return html.ToString();
        }
    }
}
