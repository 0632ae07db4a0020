/*
 * Loads an XML model from a file, an XmlReader or a string, optionally decrypting it first with
 * the imported encryptor, and saves it back plain or encrypted. Every load path builds an
 * XmlDocument and passes it to LoadXmlDocument, which calls InitDefaultValues and then hands the
 * root element to the subclass's LoadModelFromXML. Saving asks the subclass for
 * GetModelAsXMLDocument and writes that document. The path, encryption flag and key from the last
 * load are kept, so the parameterless Save writes back to the same place in the same way.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Torrarix.Idea.Encryptor;

namespace torneTo.Web.Common
{
    public abstract class BaseXmlReader
    {
        #region Members

        /// <summary>
        /// Set by the file and reader loads and cleared to null by LoadXml; the parameterless Save
        /// writes to this path.
        /// </summary>
        protected string _path;
        protected bool _encrypted;
        /// <summary>
        /// Kept together with _encrypted so that Save() re-encrypts with the key the data was
        /// loaded with.
        /// </summary>
        protected string _enryptionKey = string.Empty;

        private const string ENCRYPTION_MODE = "ecb";

        /// <summary>
        /// One instance per reader; every encrypt and decrypt call goes through it with
        /// ENCRYPTION_MODE as the mode argument.
        /// </summary>
        private IdeaEncryptor _encryptor = new IdeaEncryptor();

        #endregion

        #region Methodes

        /// <summary>
        /// Receives the document's root element after InitDefaultValues has run; the subclass reads
        /// its fields from it.
        /// </summary>
        protected abstract void LoadModelFromXML(XmlNode documentElemenetNode);

        /// <summary>
        /// Supplies the document that Save writes; its InnerXml is the text that gets encrypted.
        /// </summary>
        protected abstract XmlDocument GetModelAsXMLDocument();

        #region Creators

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseXmlReader"/> class.
        /// </summary>
        protected BaseXmlReader()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseXmlReader"/> class.
        /// </summary>
        protected BaseXmlReader(string filePath)
        {
            // Loading from a base constructor runs the subclass overrides before the subclass
            // constructor body, so those overrides cannot rely on fields that the subclass
            // constructor sets.
            Load(filePath);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseXmlReader"/> class.
        /// </summary>
        protected BaseXmlReader(string filePath, bool encrypted, string encryptionKey)
        {
            Load(filePath, encrypted, encryptionKey);
        }

        #endregion

        #region Loads

        /// <summary>
        /// Load XML document from XML file path.
        /// </summary>
        public void Load(string xmlFilePath)
        {
            Load(xmlFilePath, false, string.Empty);
        }

        /// <summary>
        /// Load XML document from XML reader
        /// </summary>
        public void Load(XmlReader xmlReader)
        {
            DebugLogger.LogInfo("Starting BaseXmlReader.Load(XmlReader) file: " + xmlReader.BaseURI);
            try
            {
                // If BaseURI is empty or relative, the Uri constructor throws; the empty catch
                // then leaves _path at its earlier value.
                _path = new Uri(xmlReader.BaseURI).AbsolutePath;
            }
            catch { } // ignore
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.Load(xmlReader);
            }
            catch (XmlException ex)
            {
                DebugLogger.LogError(ex, "Loading xml failed " + xmlReader.BaseURI);
                // An XmlException is rethrown unchanged with its line information; any other
                // failure is wrapped below.
                throw;
            }
            catch (Exception ioex)
            {
                DebugLogger.LogError("Loading xml failed " + xmlReader.BaseURI);
                throw new Exception("Loading xml failed.", ioex);
            }

            LoadXmlDocument(xmlDoc);
            DebugLogger.LogInfo("Ended BaseXmlReader.Load(XmlReader) file: " + xmlReader.BaseURI);
        }

        /// <summary>
        /// Load XML document from XML file path.
        /// </summary>
        public void Load(string xmlFilePath, bool encrypted, string encryptionKey)
        {
            DebugLogger.LogInfo("Starting BaseXmlReader.Load() file: " + xmlFilePath);
            if (xmlFilePath == null)
            {
                throw new ArgumentNullException("xmlFilePath");
            }

            // A whitespace-only path such as "   " trims to length 0 and is rejected here.
            if (xmlFilePath.Trim().Length == 0)
            {
                throw new ArgumentException("Parameter cannot be empty", "xmlFilePath");
            }

            // These are stored before reading, so after a failed load the object still holds the
            // new path, flag and key.
            _path = xmlFilePath;
            _encrypted = encrypted;
            _enryptionKey = encryptionKey;

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                if (encrypted)
                {
                    string sXmlContent = null;
                    try
                    {
                        // A decryption error is wrapped as "Decryption failed.", then caught by
                        // the outer catch and wrapped again as "Loading xml failed.", so the
                        // original error is two InnerException levels down.
                        sXmlContent = GetDecrpyptedContentFromFile(xmlFilePath, encryptionKey);
                    }
                    catch (System.Exception ex)
                    {
                        throw new Exception("Decryption failed.", ex);
                    }
                    xmlDoc.LoadXml(sXmlContent);
                }
                else
                {
                    xmlDoc.Load(xmlFilePath);
                }
            }
            catch (XmlException ex)
            {
                DebugLogger.LogError(ex, "Loading xml failed " + xmlFilePath);
                throw;
            }
            catch (Exception ioex)
            {
                DebugLogger.LogError("Loading xml failed " + xmlFilePath);
                throw new Exception("Loading xml failed.", ioex);
            }

            LoadXmlDocument(xmlDoc);
            DebugLogger.LogInfo("Ended BaseXmlReader.Load() file: " + xmlFilePath);
        }

        /// <summary>
        /// Load XML document from ascii xml string
        /// </summary>
        public void LoadXml(string xmlString)
        {
            LoadXml(xmlString, false, string.Empty);
        }

        /// <summary>
        /// Load XML document from ascii xml string
        /// </summary>
        public void LoadXml(string xmlString, bool encrypted, string encryptionKey)
        {
            if (xmlString == null)
            {
                throw new ArgumentNullException("xmlString");
            }

            if (xmlString.Trim().Length == 0)
            {
                throw new ArgumentException("Parameter cannot be empty", "xmlString");
            }

            XmlDocument xmlDoc = new XmlDocument();

            // With _path null, a later parameterless Save() throws ArgumentNullException; only
            // Save(path) works after a string load.
            _path = null;
            _encrypted = encrypted;
            _enryptionKey = encryptionKey;

            if (encrypted)
            {
                try
                {
                    // Decryption runs outside the parse try block here, so "Decryption failed."
                    // reaches the caller without the outer "Loading xml failed." wrapper.
                    xmlString = GetDecrpyptedContentFromString(xmlString, encryptionKey);
                }
                catch (System.Exception ex)
                {
                    throw new Exception("Decryption failed.", ex);
                }
            }

            try
            {
                xmlDoc.LoadXml(xmlString);
            }
            catch (Exception ioex)
            {
                // Unlike the file load, an XmlException is wrapped here too.
                throw new Exception("Loading xml failed.", ioex);
            }

            LoadXmlDocument(xmlDoc);
        }

        private void LoadXmlDocument(XmlDocument xmlDoc)
        {

            //Init all fields to it's default values
            InitDefaultValues();

            // InitDefaultValues runs first, so a subclass can reset its fields and a reload does
            // not start from the previous model's values.
            LoadModelFromXML(xmlDoc.DocumentElement);
        }

        protected virtual void InitDefaultValues()
        {
        }

        #endregion

        #region Saves

        public virtual void Save()
        {
            // Uses the path, flag and key stored by the last load, which makes it a write-back of
            // the loaded source.
            Save(_path, _encrypted, _enryptionKey);
        }

        public virtual void Save(string xmlFilePath)
        {
            Save(xmlFilePath, false, string.Empty);
        }

        public virtual void Save(string xmlFilePath, bool encrypted, string encryptionKey)
        {
            DebugLogger.LogDebug("Starting BaseXmlReader.Save() file: " + xmlFilePath);
            if (xmlFilePath == null)
            {
                throw new ArgumentNullException("xmlFilePath");
            }

            if (xmlFilePath.Trim() == string.Empty)
            {
                throw new ArgumentException("Parameter cannot be empty", "xmlFilePath");
            }

            XmlDocument xmlDoc = GetModelAsXMLDocument();

            if (encrypted)
            {
                // A false return only skips the success log line; no exception is raised.
                if (EcrpyptFile(xmlDoc.InnerXml, xmlFilePath, encryptionKey))
                {
                    DebugLogger.LogDebug("Encrpted file has been save to location: " + xmlFilePath);
                }
            }
            else
            {
                xmlDoc.Save(xmlFilePath);
            }
            DebugLogger.LogDebug("Ended BaseXmlReader.Save() file: " + xmlFilePath);
        }

        private string GetDecrpyptedContentFromFile(string encryptedFilePath, string encryptionKey)
        {
            return _encryptor.DecryptStringFromFile(encryptedFilePath, encryptionKey, ENCRYPTION_MODE);
        }

        private bool EcrpyptFile(string xmlFileText, string outputFilePath, string encryptionKey)
        {
            return _encryptor.EncryptStringToFile(xmlFileText, encryptionKey, outputFilePath, ENCRYPTION_MODE, true, false);
        }

        private string GetDecrpyptedContentFromString(string encryptedContent, string encryptionKey)
        {
            return _encryptor.DecryptString(encryptedContent, true, ENCRYPTION_MODE, encryptionKey, false); ;
        }

        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Holds the last loaded file path, or null after LoadXml.
        /// </summary>
        public string FilePath
        {
            [DebuggerStepThrough]
            get { return _path; }
        }
        #endregion
    }
}
