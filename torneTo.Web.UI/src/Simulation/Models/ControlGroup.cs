/*
 * Builds a ControlGroup XML element with a name attribute, expanded set to false and
 * caller-supplied inner markup, appends it to the root of an XML file on disk, and returns the
 * element's markup.
 */
using System.Web.Mvc;
using System.Xml;

namespace torneTo.Web.UI.Simulation.Models {
    public class ControlGroup {
        private XmlDocument _xmlDocument;
        private XmlElement _newElement;

        public ControlGroup() { }

        public ControlGroup(string groupName, string innerHTML) {
            Utility commonMethods = new Utility();
            _xmlDocument = new XmlDocument();
            _newElement = _xmlDocument.CreateElement("ControlGroup", "");
            _newElement.InnerText = "";
            _newElement.SetAttribute("name", groupName);
            _newElement.SetAttribute("expanded", "false");
            // This is parsed as XML, so innerHTML must be a well-formed fragment or the
            // constructor throws; it replaces the empty text set above.
            _newElement.InnerXml = innerHTML;
        }

        public string save(string xmlPath) {
            // The file is loaded into the same document that created the element, so the element
            // can be appended without importing it; the two-argument constructor must run first.
            _xmlDocument.Load(xmlPath);
            _xmlDocument.DocumentElement.AppendChild(_newElement);
            _xmlDocument.Save(xmlPath);
            // Return XML string of the group
            return _newElement.OuterXml;
        }

        public XmlElement getElement() { return _newElement; }
    }
}
