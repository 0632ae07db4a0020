/*
 * Parses a JSON array of document descriptions and saves each one as an HTML file through SaveAs,
 * in array order.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace torneTo.Web.UI.Simulation.Models
{
    public class SaveAll
    {
        private string _documets = "";
        private string _url = "";
        private string _type = "File";
        private string _innerHTML = "";
        private string _formName = "";
        private string _width = "";
        private string _height = "";
        private string _json = "";
        private string _extension = "";

        public SaveAll() { }

        public SaveAll(string documents)
        {
            _documets = documents;
        }

        #region Functions

        public void saveAll()
        {
            // Each element must be an object with innerHTML, formName, size.width, size.height,
            // saveUrl and extension; a missing key throws and stops the saves that remain.
            var deserializeObj = new JavaScriptSerializer().DeserializeObject(_documets);
            object[] objs = (object[])deserializeObj;
            foreach (Dictionary<string, object> ob in objs)
            {
                _innerHTML = ob["innerHTML"].ToString();
                _formName = ob["formName"].ToString();
                _width = ((Dictionary<string, object>)ob["size"])["width"].ToString();
                _height = ((Dictionary<string, object>)ob["size"])["height"].ToString();
                // saveUrl is taken relative to the application root and mapped to a physical
                // folder, which needs a live HTTP request.
                _url = HttpContext.Current.Server.MapPath("~/" + ob["saveUrl"].ToString());
                _extension = ob["extension"].ToString();

                // The file is written into that folder under the name formName plus extension.
                SaveAs objSaveAs = new SaveAs(_type, _innerHTML, _formName, _url, _height, _width, _extension);
                objSaveAs.save();
            }
        }

        #endregion
    }
}
