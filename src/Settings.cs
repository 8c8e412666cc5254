using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

	internal sealed partial class Common
	{
		/// <summary>
		/// Number format of the export: '.' as decimal separator, no group separator. Kept in
		/// Module1's gcroot slot, which the exit handler frees.
		/// </summary>
		public static unsafe NumberFormatInfo NumFmt()
		{
			fixed (mo* slot = &Module1.numFmtRoot)
			{
				if (*(long*)slot == 0L)
				{
					NumberFormatInfo numFmt = new NumberFormatInfo();
					numFmt.NumberDecimalSeparator = ".";
					numFmt.NumberGroupSeparator = "";
					Module1.SetTarget(Module1.CreateRoot(slot), numFmt);
					Module1.RegisterExitHandler();
				}
				return Module1.Dereference(slot);
			}
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Settings of the export, read from uktj.config beside the drawing
	/// </summary>
	internal sealed class ConfigParser
	{
		public double XCoordBase;
		public double YCoordBase;
		public ValueSubstitution SubstTable;
		/// <summary>
		/// Output and log files, relative to the folder of uktj.config
		/// </summary>
		public String OutputFile;
		public String LogFile;

		public ConfigParser(String fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;
			String folder = Path.GetDirectoryName(Path.GetFullPath(fileName));

			XCoordBase = Double.Parse(root["XCoordBase"].InnerText, CultureInfo.InvariantCulture);
			YCoordBase = Double.Parse(root["YCoordBase"].InnerText, CultureInfo.InvariantCulture);
			OutputFile = Path.Combine(folder, root["OutputFile"].InnerText);
			LogFile = Path.Combine(folder, root["LogFile"].InnerText);
			SubstTable = new ValueSubstitution(root["SubstTable"]);
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Configured values of the UKTJ elements, one SubstElement per kind
	/// </summary>
	internal sealed class ValueSubstitution
	{
		/// <summary>
		/// Values of one kind: by layer and key, by key from an object data field, and defaults.
		/// Each query gives null where nothing is configured.
		/// </summary>
		public sealed class SubstElement
		{
			Hashtable layerValues = new Hashtable();
			Hashtable objDataFields = new Hashtable();
			Hashtable defaultValues = new Hashtable();

			public SubstElement(XmlElement table)
			{
				if (table == null)
					return;
				foreach (XmlElement e in table.SelectNodes("layer"))
					layerValues[e.GetAttribute("name") + "\n" + e.GetAttribute("key")] = e.GetAttribute("value");
				foreach (XmlElement e in table.SelectNodes("objdata"))
					objDataFields[e.GetAttribute("key")] = e.GetAttribute("field");
				foreach (XmlElement e in table.SelectNodes("default"))
					defaultValues[e.GetAttribute("key")] = e.GetAttribute("value");
			}

			public String QueryLayerSubst(String layer, String key)
			{
				return (String)layerValues[layer + "\n" + key];
			}

			public String QueryObjDataSubst(String key, ObjData objData)
			{
				String field = (String)objDataFields[key];
				return field == null ? null : objData.QueryField(field);
			}

			public String QueryDefaultValue(String key)
			{
				return (String)defaultValues[key];
			}
		}

		public SubstElement rajamerkit;
		public SubstElement kiinteistorajat;
		public SubstElement rekisteriyksikot;
		public SubstElement maaraalat;

		public ValueSubstitution(XmlElement table)
		{
			rajamerkit = new SubstElement(table["rajamerkit"]);
			kiinteistorajat = new SubstElement(table["kiinteistorajat"]);
			rekisteriyksikot = new SubstElement(table["rekisteriyksikot"]);
			maaraalat = new SubstElement(table["maaraalat"]);
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// The object data fields of one entity of the drawing
	/// </summary>
	internal sealed class ObjData
	{
		Dictionary<String, String> fields;

		public unsafe ObjData(AcDbObjectId* id)
		{
			fields = id->entity().fields;
		}

		/// <summary>
		/// The value of the named field, null when the entity has none
		/// </summary>
		public String QueryField(String name)
		{
			String value;
			return fields.TryGetValue(name, out value) ? value : null;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// The export's log file
	/// </summary>
	internal sealed class Logging
	{
		public enum Severity { INFO }

		String fileName;

		public Logging(String fileName)
		{
			this.fileName = fileName;
		}

		public void AppendToLog(String text, Severity severity)
		{
			File.AppendAllText(fileName, String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, severity, text, Environment.NewLine));
		}
	}
