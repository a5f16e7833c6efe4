/*
 * Stores one setting, CondaPath, in Conda.Settings.xml under the settings folder: the constructor
 * reads Application/CondaPath, and Save rewrites the whole file. All read and write errors are
 * swallowed.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace PelbeRex.Core
{
	/// <summary>
	/// Class that models the Conda specific settings
	/// </summary>
	internal class CondaSettings
	{
		private string m_FileName;

		public string FileName
		{
			get { return m_FileName; }
			set { m_FileName = value; }
		}

		private string m_CondaPath;

		public string CondaPath
		{
			get { return m_CondaPath; }
			set { m_CondaPath = value; }
		}

		private readonly string m_SettingsFolder;

		/// <summary>
		/// Constructor
		/// </summary>
		public CondaSettings()
		{
			SystemLocation loc = CoreShared.GetSystemLocation();

			this.m_SettingsFolder = CoreShared.GetSettingsFolder(loc, false);
			this.FileName = Path.Combine(this.m_SettingsFolder, "Conda.Settings.xml");

			if (File.Exists(this.FileName))
			{
				try
				{
					XDocument doc = XDocument.Load(this.FileName);
					XElement appElem = doc.Element("Application");

					// If the root is not Application, appElem is null, the access throws, and the
					// catch leaves CondaPath null; a missing CondaPath element also gives null.
					this.CondaPath = appElem.Element("CondaPath")?.Value;
				}
				catch (Exception)
				{
					// ignored
				}
			}
		}

		/// <summary>
		/// Save settings
		/// </summary>
		public void Save()
		{
			try
			{
				if (!Directory.Exists(this.m_SettingsFolder))
				{
					Directory.CreateDirectory(this.m_SettingsFolder);
				}

				if (File.Exists(this.FileName))
				{
					File.Delete(this.FileName);
				}

				XDocument doc = new XDocument();

				XElement appElem = new XElement("Application");
				doc.Add(appElem);

				appElem.Add(new XAttribute("version", "1.0000"));
				// A null CondaPath is written as an empty element, which the constructor then
				// reads back as an empty string.
				appElem.Add(new XElement("CondaPath", this.CondaPath));

				doc.Save(this.FileName);
			}
			catch (Exception)
			{
				// ignored
			}
		}
	}
}
