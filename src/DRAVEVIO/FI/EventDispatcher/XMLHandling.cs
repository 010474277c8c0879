/*
 * Looks up the display texts for an event code in an XML catalogue and translates them through a
 * file-based resource set. InitXMLHandling must run first: it loads the XML into the document made
 * by the constructor and builds the translation resource manager. A failure there is only
 * reported, which leaves the document empty or the manager null. GetEventTexts then finds the
 * Event element by its code attribute and fills the caller's entry. CleanXMLHandling drops all
 * state, after which the instance cannot serve lookups.
 */
using System;
using System.IO;
using System.Resources;
using System.Xml;
using System.Xml.XPath;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.FI.EventDispatcher
{
    public class XMLHandling
    {
        private string XMLPath = "";
        private string ResourcePath = "";

        private ResourceManager resManager;
        private XmlDocument XDoc;
        private XPathNavigator XMLNavigator;
        /// <summary>
        /// Shared by all instances, it holds only this class's own messages. It is separate from
        /// resManager, which translates event texts.
        /// </summary>
        private static ResourceManager resourceManager
                    = new ResourceManager
                    ("EventDispatcher.Dyn_XMLHandling",
                        System.Reflection.Assembly.GetExecutingAssembly());

        public XMLHandling ()
        {
            XDoc	    = new XmlDocument();
            XMLNavigator = XDoc.CreateNavigator();
        }

        public bool GetEventTexts(ref PCMEventListEntry ev, string eventCode)
        {
            // For eventCode "E12" the query is //Event[@code='E12']/SignalName, and the first
            // match anywhere in the document is used. The code goes in unescaped, so a quote
            // inside it makes the expression invalid, which ends up in the XPathException handler.
            string eventSignalName = string.Concat("//Event[@code='", eventCode, "']/SignalName") ;
            string eventStatusText = string.Concat("//Event[@code='", eventCode, "']/StatusText") ;
            string eventCustomInfo = string.Concat("//Event[@code='", eventCode, "']/CustomInfo") ;
            XmlNode nodeXml = null;

            try
		    {

    			string resourceString = "";

                nodeXml = XDoc.SelectSingleNode(eventSignalName);
                if (nodeXml != null)
                {
                    // A missing resource key, or a resource manager that could not be created, gives
                    // null, so the raw catalogue text is used instead and an error message is raised
                    // for the signal name only.
                    if ((resourceString = resManager?.GetString(nodeXml.InnerText)) != null)
                    {
                        ev.SignalName = resourceString;
                    }
                    else
                    {
                             new PCMToolMessage (resourceManager.GetString("noLanguageMapping")
                                                 + ": " + nodeXml.InnerText, Category.ERROR);
                        ev.SignalName = nodeXml.InnerText;
                    }
                }

                // A missing node leaves the existing field value unchanged, here and for the other
                // two fields.
                nodeXml = XDoc.SelectSingleNode(eventStatusText);
                if (nodeXml != null)
                {
                    if ((resourceString = resManager?.GetString(nodeXml.InnerText)) != null)
                    {
                        ev.StatusText = resourceString;
                    }
                    else
                    {
                        // Unlike the signal name, an untranslated status text falls back to the
                        // raw text without raising a message.
                        ev.StatusText = nodeXml.InnerText;
                    }
                }

                nodeXml = XDoc.SelectSingleNode(eventCustomInfo);
                if (nodeXml != null)
                {
                    if ((resourceString = resManager?.GetString(nodeXml.InnerText)) != null)
                    {
                        ev.CustomInfoText = resourceString;
                    }
                    else
                    {
                        // Untranslated custom info is cleared rather than shown raw.
                        ev.CustomInfoText = "";
                    }
               }

            }
		    catch (XPathException xPathException)
		    {
                // Fields assigned before the failing query keep their new values.
                new PCMToolException (xPathException);
                return false;
		    }
            return true;
        }

        public void InitXMLHandling (string xmlPath, string resPath)
        {
            XMLPath = xmlPath;
            ResourcePath = resPath;

            try
            {
                XDoc.Load(xmlPath);
			    // For resPath "res/Events.resources" this gives base name "Events" in directory
			    // "res". If Load throws, this line is skipped, so resManager keeps its earlier
			    // value.
			    resManager = ResourceManager.CreateFileBasedResourceManager(Path.GetFileNameWithoutExtension(resPath), Path.GetDirectoryName(resPath), null);
            }
           catch (Exception e)
            {
                new PCMToolMessage (resourceManager.GetString("initFailed")
                                    + ": " + e.Message, Category.ERROR);
            }

        }

        public void CleanXMLHandling()
        {

            resManager = null;
            XDoc = null;
            XMLNavigator = null;
            XMLPath = null;
            ResourcePath = null;
        }
    }
}
