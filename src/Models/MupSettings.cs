/*
 * Loads the MUP definition XML and collects its registry-key entries into a public list that the
 * plan and apply handlers later read. ParseMup must run before that list is used. A load failure
 * returns false and sets the model's error message. Missing XML elements leave the matching fields
 * null and do not raise an error.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BootstrapperUX.Models;
using TorsaZo.Models;

namespace MelsaLia.Models
{
	/// <summary>
	/// Holds the inner text of one registrykey element. A field stays null when its child element
	/// is absent.
	/// </summary>
	public class MupRegistryKey
	{
		public string Name;
		public string Value;
		public string DisplayName;
		public string DisplayValue;
	}
    public class MupSettings
    {
		private TorritixUWDInstallBundle m_model;
        private XmlDocument m_xmlDoc;
        private XmlNamespaceManager m_xmlnsManager;
		public List<MupRegistryKey> MupRegistryKeys;

        public MupSettings(TorritixUWDInstallBundle model)
		{
            m_model = model;
			// The list is created only here, so calling ParseMup again appends to the existing
			// entries.
			MupRegistryKeys = new List<MupRegistryKey>();
		}

        public bool ParseMup(string xmlFile)
        {
            m_xmlDoc = new XmlDocument();
            try
            {
                m_xmlDoc.Load(xmlFile);
                m_xmlnsManager = new XmlNamespaceManager(m_xmlDoc.NameTable);
                // Every XPath query below uses prefix "p", so the elements must sit in this
                // namespace or they are not matched.
                m_xmlnsManager.AddNamespace("p", "http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                m_model.ResultMessage = m_model.GetLocalizedString("Error_1603");
                return false;
            }

			// The result is ignored. A document without the registrykeys path leaves the list
			// empty, and ParseMup still returns true.
			ParseMupRegistryKeys();
            return true;
        }

		private bool ParseMupRegistryKeys()
		{
			XmlNode xmlNode = m_xmlDoc.SelectSingleNode("/p:MUPDefinition/p:inventorymetadata/p:fullpackageidentifier/p:registrykeys", m_xmlnsManager);
			if (xmlNode != null)
			{
				XmlNodeList xmlList = xmlNode.SelectNodes("p:registrykey", m_xmlnsManager);
				if (xmlList != null)
				{
					foreach (XmlNode xmlRootNode in xmlList)
					{
						XmlNode name = xmlRootNode.SelectSingleNode("p:name", m_xmlnsManager);
						XmlNode value = xmlRootNode.SelectSingleNode("p:value", m_xmlnsManager);
						XmlNode displayName = xmlRootNode.SelectSingleNode("p:displayName", m_xmlnsManager);
						XmlNode displayValue = xmlRootNode.SelectSingleNode("p:displayValue", m_xmlnsManager);

						var key = new MupRegistryKey();

						if (name != null)
							key.Name = name.InnerText;
						if (value != null)
							key.Value = value.InnerText;
						if (displayName != null)
							key.DisplayName = displayName.InnerText;
						if (displayValue != null)
							key.DisplayValue = displayValue.InnerText;

						MupRegistryKeys.Add(key);
					}
				}
			}
			return true;
		}
    }
}
