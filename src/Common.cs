/*
 * Builds the UKTJ maintenance XML document from drawing objects and logs how many were written and
 * how many were dropped. Common holds the namespace strings and the shared config, progress form
 * and log that the other classes reach statically, so all three must be assigned before an export
 * starts. XMLExport creates the root element. It then asks each domain object (Rajamerkki,
 * Kiinteistoraja, KaavoitettuAlue, Maaraala, Rekisteriyksikko) to append itself under a container
 * element made on first use, counts the rejected ones in Stats and gathers the ids of exported
 * objects. Field values come from the config substitution table through each class's ConvWorker.
 * Point positions pass through PisteSijainti, which adds the configured coordinate base.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using ProgressForm;

	/// <summary>
	/// A global class for configuration-type things,
	/// like UKTJ XML namespaces
	/// </summary>
	internal sealed partial class Common
	{
		/// <summary>
		/// UKTJ XML namespace
		/// </summary>
		public static String xmlNs = "http://xml.nls.fi/XML/Namespace/Kiinteistotietojarjestelma/Yllapito/2004-09";
		/// <summary>
		/// XML schema instance namespace
		/// </summary>
		public static String xsiNs = "http://www.w3.org/2001/XMLSchema-instance";
		/// <summary>
		/// GML namespace
		/// </summary>
		public static String gmlNs = "http://www.opengis.net/gml";
		/// <summary>
		/// XML namespace
		/// </summary>
		public static String xmlnsNs = "http://www.w3.org/2000/xmlns/";
		public static String xlinkNs = "http://www.w3.org/1999/xlink";
		public static String  irrottavaSovellus = "Beldalio Map KTJkii Export";
		public static String  xsiSchemaLocation = "http://xml.nls.fi/XML/Schema/Kiinteistotietojarjestelma/Yllapito/2004-09/TietoaKiinteistorekisterinYllapitoon.xsd";

		/// <summary>
		/// Shared configuration read by PisteSijainti and by every ConvWorker. It must be assigned
		/// before any object is converted, because those reads would otherwise throw
		/// NullReferenceException.
		/// </summary>
		public static ConfigParser config;
		/// <summary>
		/// Shared progress window. ExportRajamerkit and ExportKiinteistorajat call Increment on it
		/// once per object id, so it must be set before they run.
		/// </summary>
		public static ProgressForm.ProgressForm progress;
		/// <summary>
		/// Shared log; LogStatistics writes its summary here at INFO severity.
		/// </summary>
		public static Logging log;
	
		/// <summary>
		/// Default constructor
		/// </summary>
		public Common()
		{
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// A sub-element, processed internally in a UKTJ element
	/// </summary>
	internal sealed class PisteSijainti
	{
		/// <summary>
		/// Raw coordinates before the configured base offset. X, Y and AppendToNode add XCoordBase
		/// and YCoordBase on every read, so the stored values stay relative.
		/// </summary>
		public double x;
		public double y;

		public PisteSijainti()
		{
		}

		public PisteSijainti(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
		
		/// <summary>
		/// X coord, after applying base offset
		/// </summary>
		public double X
		{
			get {return Common.config.XCoordBase + x;} 
		}

		/// <summary>
		/// Y coord, after applying base offset
		/// </summary>
		public double Y
		{
			get {return Common.config.YCoordBase + y;} 
		}

		/// <summary>
		/// Makes an XML export tree off this object, and places it
		/// under the given node.
		/// </summary>
		public void AppendToNode(XmlNode root, XmlDocument xmlDoc)
		{
			// Produces sijainti, then Piste, then pos beneath it. The first two get the UKTJ
			// namespace with no prefix; pos gets the GML namespace with the gml prefix.
			XmlElement sijaintiXml = xmlDoc.CreateElement(null, "sijainti", Common.xmlNs);
			root.AppendChild(sijaintiXml);

			XmlElement tasopisteXml = xmlDoc.CreateElement(null, "Piste", Common.xmlNs);
			sijaintiXml.AppendChild(tasopisteXml);
			
			XmlElement pos = xmlDoc.CreateElement("gml:pos", Common.gmlNs);
			// Same sums as the X and Y properties, computed inline.
			double _x = Common.config.XCoordBase + x;
			double _y = Common.config.YCoordBase + y;
			
			// The position text is y first, then x, separated by a space. With XCoordBase 1000,
			// YCoordBase 2000, x 10 and y 20 it holds 2020 then 1010, each formatted with
			// Common.NumFmt(). Swapping the arguments would swap the axes in the output.
			pos.InnerText = String.Format("{0} {1}", _y.ToString(Common.NumFmt()), _x.ToString(Common.NumFmt())); 
			tasopisteXml.AppendChild(pos);
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// UKTJ XML Rajamerkki element 
	/// </summary>
	internal sealed partial class Rajamerkki
	{
		/// <summary>
		/// UKTJ numerotieto element, internal use
		/// </summary>
		sealed class NumeroTeksti
		{
			/// <summary>
			/// AppendToDocument uses this point's x and y as the Rajamerkki location, so it must
			/// point to a valid point before export.
			/// </summary>
			public unsafe AcGePoint3d* blockPos;
			/// <summary>
			/// Written as the siirtymaP and siirtymaI attributes of the numero element.
			/// </summary>
			public Double siirtymaP;
			public Double siirtymaI;
			public String text;

			public NumeroTeksti () {}
		}

		/// <summary>
		/// Must be set before AppendToDocument. Its text decides whether numero is written, and its
		/// blockPos is always read for the location.
		/// </summary>
		NumeroTeksti numero;	// Numero
		ObjData		  objData;

		/// <summary>
		/// Layer name that ConvWorker tries first when looking up a value.
		/// </summary>
		String		  acadLayer;
		unsafe AcDbObjectId* acadObjId;

		/// <summary>
		/// These keys serve both as substitution table keys and as XML element names, so renaming
		/// one changes both the lookup and the output.
		/// </summary>
		static String rajamerkkilajiStr = "rajamerkkilaji";
		static String numeroStr = "numero";
		static String tasosijaintitarkkuusStr = "tasosijaintitarkkuus";
		static String rakenneStr = "rakenne";
		static String lahdeaineistoStr = "lahdeaineisto";
		static String suhdeMaanpintaanStr = "suhdeMaanpintaan";
		static String olemassaoloStr = "olemassaolo";

		public Rajamerkki(ObjData o)
		{
			objData = o;
		}

		/// <summary>
		/// Outputs a temporal internal presentation to the XML document tree
		/// </summary>
		public unsafe bool AppendToDocument(XmlNode root, XmlDocument xmlDoc)
		{
			// Checked before anything is created, so a rejected object leaves no partial element
			// under root. The caller counts the false result as a discard.
			if (!MandatoryFieldsOK())
				return false;		// Failure - object will be discarded

			XmlElement rajamerkkiXml = xmlDoc.CreateElement(null, "Rajamerkki", Common.xmlNs);

			root.AppendChild(rajamerkkiXml);
			
			XmlElement rajamerkkilajiXml = xmlDoc.CreateElement(null, rajamerkkilajiStr, Common.xmlNs);
			rajamerkkilajiXml.InnerText = this.ConvWorker(rajamerkkilajiStr);
			rajamerkkiXml.AppendChild(rajamerkkilajiXml);

			// numero is optional and is left out when its text is null. Its two attributes are
			// created with an empty namespace URI.
			if (numero.text != null)
			{
				XmlElement numeroXml = xmlDoc.CreateElement(null, numeroStr, Common.xmlNs);
				numeroXml.InnerText = numero.text;
				XmlAttribute siirtymaPAtt = numeroXml.SetAttributeNode("siirtymaP", "");
				siirtymaPAtt.Value = numero.siirtymaP.ToString(Common.NumFmt());
				XmlAttribute siirtymaIAtt = numeroXml.SetAttributeNode("siirtymaI", "");
				siirtymaIAtt.Value = numero.siirtymaI.ToString(Common.NumFmt());
				rajamerkkiXml.AppendChild(numeroXml);
			}

			// Each optional element is written only when a value resolves. ConvWorker runs twice
			// per element, once to test and once for the text, so both lookups must give the same
			// answer. The order of these blocks is the element order in the output.
			if (ConvWorker(tasosijaintitarkkuusStr) != null)
			{
				XmlElement tasosijaintitarkkuusXml = xmlDoc.CreateElement(null, tasosijaintitarkkuusStr, Common.xmlNs);
				tasosijaintitarkkuusXml.InnerText = this.ConvWorker(tasosijaintitarkkuusStr);
				rajamerkkiXml.AppendChild(tasosijaintitarkkuusXml);
			}

			if (ConvWorker(rakenneStr)  != null)
			{
				XmlElement rakenneXml = xmlDoc.CreateElement(null, rakenneStr, Common.xmlNs);
				rakenneXml.InnerText = this.ConvWorker(rakenneStr);
				rajamerkkiXml.AppendChild(rakenneXml);
			}

			if (ConvWorker(lahdeaineistoStr) != null)
			{
				XmlElement lahdeaineistoXml = xmlDoc.CreateElement(null, lahdeaineistoStr, Common.xmlNs);
				lahdeaineistoXml.InnerText = this.ConvWorker(lahdeaineistoStr);
				rajamerkkiXml.AppendChild(lahdeaineistoXml);
			}

			if (ConvWorker(suhdeMaanpintaanStr) != null)
			{
				XmlElement suhdeMaanpintaanXml = xmlDoc.CreateElement(null, suhdeMaanpintaanStr, Common.xmlNs);
				suhdeMaanpintaanXml.InnerText = this.ConvWorker(suhdeMaanpintaanStr);
				rajamerkkiXml.AppendChild(suhdeMaanpintaanXml);
			}

			if (ConvWorker(olemassaoloStr) != null)
			{
				XmlElement olemassaoloXml = xmlDoc.CreateElement(null, olemassaoloStr, Common.xmlNs);
				olemassaoloXml.InnerText = this.ConvWorker(olemassaoloStr);
				rajamerkkiXml.AppendChild(olemassaoloXml);
			}

			// The location element is appended last, after all optional elements.
			PisteSijainti sijainti = new PisteSijainti(numero.blockPos->x, numero.blockPos->y);
			sijainti.AppendToNode(rajamerkkiXml, xmlDoc);

			return true;
		}
		
		public unsafe AcDbObjectId* AcadObjId {get{return acadObjId;}}
			
		/// <summary>
		/// Each of these private accessors wraps a single ConvWorker key.
		/// </summary>
		private String Rajamerkkilaji()
		{
			return ConvWorker(rajamerkkilajiStr);
		}
	
		private String Numero()
		{
			return ConvWorker(numeroStr);
		}

		private String Tasosijaintitarkkuus()
		{
			return ConvWorker(tasosijaintitarkkuusStr);
		}
	
		private String Rakenne()
		{
			return ConvWorker(rakenneStr);
		}
	
		private String Lahdeaineisto()
		{
			return ConvWorker(lahdeaineistoStr);
		}

		private String SuhdeMaanpintaan()
		{
			return ConvWorker(suhdeMaanpintaanStr);
		}

		private String Olemassaolo()
		{
			return ConvWorker(olemassaoloStr);
		}

		/// <summary>
		/// rajamerkkilaji is the only required value, and it may come from any of the three lookup
		/// sources.
		/// </summary>
		private bool MandatoryFieldsOK()
		{
			if (ConvWorker(rajamerkkilajiStr) != null)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Looks up the configured conversion value for a key
		/// </summary>
		/// <param name="key"></param>
		/// <returns>configured conversion value</returns>
		private String ConvWorker(String key)
		{
			String result;

			// Lookup order is layer, then object data, then default. The first non-empty answer
			// wins, so an empty string counts as missing. For example, a layer rule returning ""
			// and object data returning "2" yields "2". Null means no source had a value.
			ValueSubstitution.SubstElement element = Common.config.SubstTable.rajamerkit;

			// First, search layer match
			result = element.QueryLayerSubst(acadLayer, key);
			if (result != null && result.Length > 0)
				return result;

			// Next, try to get substutution direct from objdata
			result = element.QueryObjDataSubst(key, objData);
			if (result != null && result.Length > 0)
				return result;

			// Last, get default value if available
			result = element.QueryDefaultValue(key);
			if (result != null && result.Length > 0)
				return result;

			return null;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// UKTJ XML Kiinteistoraja element
	/// </summary>
	internal sealed partial class Kiinteistoraja
	{
		unsafe VidLib.PolyArcUKTJ* rajaviiva;

		String kiinteistorajalaji;
		String lahdeaineisto;
		String acadLayer;
		unsafe AcDbObjectId* acadObjId;

		static String kiinteistorajalajiStr = "kiinteistorajalaji";
		static String lahdeaineistoStr = "lahdeaineisto";

		public Kiinteistoraja()
		{
		}

		public unsafe AcDbObjectId* AcadObjId {get{return acadObjId;}}
	  
		/// <summary>
		/// kiinteistorajalaji is the only value required for export.
		/// </summary>
		private bool MandatoryFieldsOK()
		{
			if (ConvWorker(kiinteistorajalajiStr) != null)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Same fallback as in Rajamerkki but without the object-data step: layer rule first, then
		/// default. Empty strings are treated as missing, and the result is null when neither
		/// source has a value.
		/// </summary>
		private String ConvWorker(String key)
		{
			String result;

			// First, search layer match
			result = Common.config.SubstTable.kiinteistorajat.QueryLayerSubst(acadLayer, key);
			if (result != null && result.Length > 0)
				return result;

			// Last, get default value if available
			result = Common.config.SubstTable.kiinteistorajat.QueryDefaultValue(key);
			if (result != null && result.Length > 0)
				return result;

			return null;
		}

		private String Kiinteistorajalaji()
		{
			return ConvWorker(kiinteistorajalajiStr);
		}
	
		private String Lahdeaineisto()
		{
			return ConvWorker(lahdeaineistoStr);
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// UKTJ XML kaavoitettuAlue element 
	/// </summary>
	internal sealed partial class KaavoitettuAlue
	{
		unsafe AcGePoint3d* centroid;
		unsafe nb* edgePtrs;
		unsafe AcMapTopology* topology;
		unsafe AcMapTopoPolygon* polygon;
		unsafe mh* exportedIds;
		/// <summary>
		/// Shared by all instances: allocated on the first FindInteriors call and reused
		/// afterwards.
		/// </summary>
		static unsafe mh* interiorIds = null;

		static String kaavalajiStr = "2150";

		public unsafe KaavoitettuAlue()
		{
			// AllocHGlobal returns uninitialised unmanaged memory outside the garbage collector,
			// so the next line constructs an empty value in place before use.
			exportedIds = (mh*)Marshal.AllocHGlobal(sizeof(mh));
			*exportedIds = new mh();
		}

		/// <summary>
		/// Fills the internally required things for the polygon.
		/// </summary>
		public unsafe bool FromDrawing(AcMapTopoPolygon* polygon, AcMapTopology* topology)
		{
			// Only the pointers are stored, so the polygon and topology must stay valid as long as
			// this object uses them.
			this.polygon = polygon;
			this.topology = topology;

			// A new unmanaged block is allocated on each call and then filled by getCentroid.
			centroid = (AcGePoint3d*)Marshal.AllocHGlobal(sizeof(AcGePoint3d));
			*centroid = new AcGePoint3d();
			polygon->getCentroid(centroid);

			return true;
		}

		/// <summary>
		/// Returns this instance's own pointer. After a successful append, XMLExport adds its
		/// contents to the export-wide ids.
		/// </summary>
		public unsafe mh* GetExportedIds()
		{
			return exportedIds;
		}

		public static unsafe void FindInteriors(mp* polygonPtrs)
		{
			if (interiorIds == null)
			{
				interiorIds = (mh*)Marshal.AllocHGlobal(sizeof(mh));
				*interiorIds = new mh();
			}
			
			// Cleared on every call, so results from an earlier polygon set don't carry over. An
			// empty polygonPtrs leaves it empty.
			interiorIds->clear();

			int k = 0;
			// FindInteriorIds runs for each polygon in index order, and size() is re-read on every
			// pass.
			while (k < polygonPtrs->size())
			{
				AcMapTopoPolygon* poly = polygonPtrs->at(k);
				FindInteriorIds(poly);
				k++;
			}
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// UKTJ XML Maaraala element 
	/// </summary>
	internal sealed partial class Maaraala
	{
		PisteSijainti p;

		unsafe AcDbObjectId* acadObjId;
		String maaraalatunnus;
		String saantokirjanMukainen;
		
		/// <summary>
		/// Only saantokirjanMukainen is set here; the other fields keep their default values.
		/// </summary>
		public Maaraala(String saantokirjanMukainen)
		{
			this.saantokirjanMukainen = saantokirjanMukainen;
		}


		public unsafe AcDbObjectId* AcadObjId {get{return acadObjId;}}
	}

  ///////////////////////////////////////////////////////////////////////////
	
	/// <summary>
	/// UKTJ Rekisteriyksikko element 
	/// </summary>
	internal sealed partial class Rekisteriyksikko
	{
		/// <summary>
		/// Discard counters for child objects. XMLExport adds the rajamerkki and kiinteistoraja
		/// counts into its own totals after each append attempt.
		/// </summary>
		public class Stats
		{
			public uint rekisteriyksikkoDiscarded = 0;
			public uint rajamerkkiDiscarded = 0;
			public uint kiinteistorajaDiscarded = 0;
		}
		
		String acadLayer;
		unsafe AcDbObjectId* acadObjId;
		unsafe mh* exportedIds;
		
		/// <summary>
		/// Children are kept in the order they were added.
		/// </summary>
		ArrayList rajamerkkiList;
		ArrayList kiinteistorajaList;
		
		public Stats stats;
		static String kiinteistotunnusStr = "kiinteistotunnus";

		public unsafe Rekisteriyksikko()
		{
			rajamerkkiList = new ArrayList();
			kiinteistorajaList = new ArrayList();
			exportedIds = (mh*)Marshal.AllocHGlobal(sizeof(mh));
			*exportedIds = new mh();
			stats = new Stats();
		}

		public unsafe mh* GetExportedIds()
		{
			return exportedIds;
		}

		public unsafe AcDbObjectId* AcadObjId {get{return acadObjId;}}
		
		public void AddRajamerkki(Rajamerkki rajamerkki)
		{
			rajamerkkiList.Add(rajamerkki);
		}

		public void AddKiinteistoraja(Kiinteistoraja kiinteistoraja)
		{
			kiinteistorajaList.Add(kiinteistoraja);
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// XML tree handler for whole export
	/// </summary>
	internal sealed partial class XMLExport
	{
		/// <summary>
		/// Ids of every exported object across all types. Single objects add their AcadObjId, while
		/// area and unit objects add their whole id lists.
		/// </summary>
		unsafe mh* exportedIds;
		/// <summary>
		/// Per-type discard counts reported by LogStatistics; the written counts are taken from the
		/// document instead.
		/// </summary>
		public class Stats
		{
			public uint rekisteriyksikkoDiscarded = 0;
			public uint rajamerkkiDiscarded = 0;
			public uint kiinteistorajaDiscarded = 0;
			public uint kaavoitettualueDiscarded = 0;
			public uint maaraalaDiscarded = 0;
		}
	
		/// <summary>
		/// WriteToFile writes the document through this writer and then closes it.
		/// </summary>
		private XmlTextWriter xmlWriter;
		private MemoryStream	memStream;
		private XmlDocument		xmlDoc;

		/// <summary>
		/// Container elements. Each is created under the root by the matching ExportToXml overload
		/// the first time an object of that type arrives.
		/// </summary>
		private XmlElement		palstatXml;
		private XmlElement		rajamerkitXml;
		private XmlElement		kiinteistorajatXml;
		private XmlElement		rekisteriyksikotXml;
		private XmlElement		kaavoitetutAlueetXml;
		private XmlElement		maaraalatXml;

		Stats stats;


		public unsafe void ExportRajamerkit(mh* objIds) 
		{
			// Progress advances once per id whether the object is exported or discarded.
			for (int i=0; i < (int) objIds->size(); i++)
			{
				Rajamerkki rajamerkki = ReadRajamerkkiFromDWG(objIds->at(i));
				ExportToXml(rajamerkki);
				Common.progress.Increment(1);
			}
		}

		public unsafe void ExportKiinteistorajat(mh* objIds) 
		{
			for (int i=0; i < (int) objIds->size(); i++)
			{
				// FromDrawing fills a new object for each id before export.
				Kiinteistoraja raja = new Kiinteistoraja();
				raja.FromDrawing(objIds->at(i));
				ExportToXml(raja);
				Common.progress.Increment(1);
			}
		}

		/// <summary>
		/// The following statistics report what non-unsuccessful operations
		/// we have done. 
		/// </summary>
		public void LogStatistics()
		{
			// Written counts come from the elements actually in the document. The whole tree is
			// searched by tag name, so matches at any depth are counted.
			XmlNodeList kiinteistoNodes = xmlDoc.GetElementsByTagName("Rekisteriyksikko");
			XmlNodeList rajamerkkiNodes = xmlDoc.GetElementsByTagName("Rajamerkki");
			XmlNodeList kiinteistorajaNodes = xmlDoc.GetElementsByTagName("Kiinteistoraja");
			XmlNodeList kaavoitettualueNodes = xmlDoc.GetElementsByTagName("KaavoitettuAlue");
			XmlNodeList maaraalaNodes = xmlDoc.GetElementsByTagName("Maaraala");

			// An absent tag gives a count of 0.
			int k_kiinteistoNodes = (kiinteistoNodes == null)? 0 : kiinteistoNodes.Count;
			int k_rajamerkkiNodes = (rajamerkkiNodes == null)? 0 : rajamerkkiNodes.Count;
			int k_kiinteistorajaNodes = (kiinteistorajaNodes == null)? 0 : kiinteistorajaNodes.Count;
			int k_kaavoitettualueNodes = (kaavoitettualueNodes == null)? 0 : kaavoitettualueNodes.Count;
			int k_maaraalaNodes = (maaraalaNodes == null)? 0 : maaraalaNodes.Count;

			// Ten placeholders in written/discarded pairs, one pair per type, in the same order as
			// formatString. For example, 12 Rajamerkki elements and 3 discards fill {2} with 12
			// and {3} with 3.
			String str = 
				"Kirjoitettu: \n o Rekisteriyksiköt: {0} kpl (hylätty {1} kpl)\n" +
				"     o Rajamerkit: {2} kpl (hylätty {3} kpl)\n" +
				"     o Kiinteistörajat: {4} kpl (hylätty {5} kpl)\n" +
				" o Kaavoitetut alueet: {6} kpl (hylätty {7} kpl)\n" +
				" o Määräalat: {8} kpl (hylätty {9} kpl)\n";

			String[] formatString = new String[] {
							k_kiinteistoNodes.ToString(),
							stats.rekisteriyksikkoDiscarded.ToString(),
							k_rajamerkkiNodes.ToString(),
							stats.rajamerkkiDiscarded.ToString(),
							k_kiinteistorajaNodes.ToString(),
							stats.kiinteistorajaDiscarded.ToString(),
							k_kaavoitettualueNodes.ToString(),
							stats.kaavoitettualueDiscarded.ToString(),
							k_maaraalaNodes.ToString(),
							stats.maaraalaDiscarded.ToString()};
         
			Common.log.AppendToLog(String.Format(str, formatString), Logging.Severity.INFO);
		}

		/// <summary>
		/// Writes the XML tree to a permanent storage.
		/// </summary>
		public void WriteToFile()
		{
			// Writes the document's content and closes the writer. After that no more can be
			// written through xmlWriter, so the tree must be complete before this call.
			xmlDoc.WriteContentTo(xmlWriter);
			xmlWriter.Close();
		}

		private unsafe void ExportToXml(Maaraala ma)
		{
			if (ma != null)
			{
				// The container is created and attached before AppendToDocument runs, so it stays
				// in the output even when every object of its type is discarded. The root element
				// must already exist.
				if (maaraalatXml == null)
				{
					maaraalatXml = xmlDoc.CreateElement(null, "maaraalat", Common.xmlNs);
					xmlDoc.DocumentElement.AppendChild(maaraalatXml);
				}

				if (ma.AppendToDocument(maaraalatXml, xmlDoc))
				{
					exportedIds->push_back(ma.AcadObjId);
				}else
				{
					stats.maaraalaDiscarded++;
				}
			}
		}

		private unsafe void ExportToXml(KaavoitettuAlue ka)
		{
			if (ka != null)
			{
				if (kaavoitetutAlueetXml == null)
				{
					kaavoitetutAlueetXml = xmlDoc.CreateElement(null, "kaavoitetutAlueet", Common.xmlNs);
					xmlDoc.DocumentElement.AppendChild(kaavoitetutAlueetXml);
				}

				if (ka.AppendToDocument(kaavoitetutAlueetXml, xmlDoc))
				{
					// On success every id gathered by the area object is appended, not just one.
					exportedIds->insert(exportedIds->end(), ka.GetExportedIds()->begin(), ka.GetExportedIds()->end());
				}else
				{
					stats.kaavoitettualueDiscarded++;
				}
			}
		}

		private unsafe void ExportToXml(Rekisteriyksikko reyk)
		{
			if (reyk != null)
			{
				if (rekisteriyksikotXml == null)
				{
					rekisteriyksikotXml = xmlDoc.CreateElement(null, "rekisteriyksikot", Common.xmlNs);
					xmlDoc.DocumentElement.AppendChild(rekisteriyksikotXml);
				}

				if (reyk.AppendToDocument(rekisteriyksikotXml, xmlDoc))
				{
					exportedIds->insert(exportedIds->end(), reyk.GetExportedIds()->begin(), reyk.GetExportedIds()->end());
				}else
				{
					stats.rekisteriyksikkoDiscarded++;
				}

				// Child discard counts are merged whether or not the unit itself was written.
				stats.kiinteistorajaDiscarded += reyk.stats.kiinteistorajaDiscarded;
				stats.rajamerkkiDiscarded += reyk.stats.rajamerkkiDiscarded;
			}
		}

		private unsafe void ExportToXml(Kiinteistoraja kraja)
		{
			if (kraja != null)
			{
				if (kiinteistorajatXml == null)
				{
					kiinteistorajatXml = xmlDoc.CreateElement(null, "kiinteistorajat", Common.xmlNs);
					xmlDoc.DocumentElement.AppendChild(kiinteistorajatXml);
				}

				if (kraja.AppendToDocument(kiinteistorajatXml, xmlDoc))
				{
					exportedIds->push_back(kraja.AcadObjId);
				}else
				{
					stats.kiinteistorajaDiscarded++;
				}
			}
		}

		private unsafe void ExportToXml(Rajamerkki rajamerkki)
		{
			if (rajamerkki != null)
			{
				if (rajamerkitXml == null)
				{
					rajamerkitXml = xmlDoc.CreateElement(null, "rajamerkit", Common.xmlNs);
					xmlDoc.DocumentElement.AppendChild(rajamerkitXml);
				}

				if (rajamerkki.AppendToDocument(rajamerkitXml, xmlDoc))
				{
					exportedIds->push_back(rajamerkki.AcadObjId);
				}else
				{
					stats.rajamerkkiDiscarded++;
				}
			}
		}

		private void CreateRootElement ()
		{
			// Root element in the UKTJ namespace with no prefix. It must exist before any
			// ExportToXml call, since those attach their containers to DocumentElement.
			XmlElement RootXml = xmlDoc.CreateElement(String.Empty, "TietoaKiinteistorekisterinYllapitoon", Common.xmlNs);
			xmlDoc.AppendChild(RootXml);
		}
	}
