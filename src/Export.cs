using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

	internal sealed partial class Common
	{
		/// <summary>
		/// Appends an element of the UKTJ namespace under parent, with text when it is given
		/// </summary>
		public static XmlElement AppendElement(XmlNode parent, String name, String text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(null, name, xmlNs);
			if (text != null)
				element.InnerText = text;
			parent.AppendChild(element);
			return element;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class Rajamerkki
	{
		/// <summary>
		/// Fills the marker from its block: layer, insertion point and number label. The label's
		/// offsets are its position less the block's, north (P) and east (I).
		/// </summary>
		public unsafe void FromDrawing(AcDbObjectId* objId)
		{
			Drawing.Entity block = objId->entity();
			acadObjId = objId;
			acadLayer = block.layer;
			numero = new NumeroTeksti();
			numero.blockPos = (AcGePoint3d*)Marshal.AllocHGlobal(sizeof(AcGePoint3d));
			*numero.blockPos = block.position;
			if (block.label != null)
			{
				numero.text = block.label;
				numero.siirtymaP = block.labelPosition.y - block.position.y;
				numero.siirtymaI = block.labelPosition.x - block.position.x;
			}
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class Kiinteistoraja
	{
		/// <summary>
		/// Fills the boundary from its polyline: layer, configured values and points.
		/// </summary>
		public unsafe void FromDrawing(AcDbObjectId* objId)
		{
			Drawing.Entity line = objId->entity();
			acadObjId = objId;
			acadLayer = line.layer;
			kiinteistorajalaji = Kiinteistorajalaji();
			lahdeaineisto = Lahdeaineisto();

			rajaviiva = (VidLib.PolyArcUKTJ*)Marshal.AllocHGlobal(sizeof(VidLib.PolyArcUKTJ));
			rajaviiva->count = line.points.Length;
			rajaviiva->points = (VidLib.Point3d*)Marshal.AllocHGlobal(line.points.Length * sizeof(VidLib.Point3d));
			fixed (AcGePoint3d* points = line.points)
				for (int i = 0; i < line.points.Length; i++)
					Module1.Assign(rajaviiva->points + i, points + i);
		}

		/// <summary>
		/// Outputs the boundary to the XML document tree; its points are written as PisteSijainti
		/// writes a point, base offset added and northing first.
		/// </summary>
		public unsafe bool AppendToDocument(XmlNode root, XmlDocument xmlDoc)
		{
			if (!MandatoryFieldsOK())
				return false;		// Failure - object will be discarded

			XmlElement kiinteistorajaXml = Common.AppendElement(root, "Kiinteistoraja", null);
			Common.AppendElement(kiinteistorajaXml, kiinteistorajalajiStr, kiinteistorajalaji);
			if (lahdeaineisto != null)
				Common.AppendElement(kiinteistorajaXml, lahdeaineistoStr, lahdeaineisto);

			StringBuilder posList = new StringBuilder();
			for (int i = 0; i < rajaviiva->count; i++)
			{
				PisteSijainti piste = new PisteSijainti(rajaviiva->points[i].x, rajaviiva->points[i].y);
				posList.Append(i == 0 ? "" : " ").Append(piste.Y.ToString(Common.NumFmt())).Append(' ').Append(piste.X.ToString(Common.NumFmt()));
			}
			XmlElement viivaXml = Common.AppendElement(Common.AppendElement(kiinteistorajaXml, "sijainti", null), "Murtoviiva", null);
			XmlElement posListXml = xmlDoc.CreateElement("gml:posList", Common.gmlNs);
			posListXml.InnerText = posList.ToString();
			viivaXml.AppendChild(posListXml);
			return true;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class Rekisteriyksikko
	{
		ObjData objData;
		String kiinteistotunnus;

		/// <summary>
		/// Fills the unit from its polygon: id, layer and object data.
		/// </summary>
		public unsafe void FromDrawing(AcMapTopoPolygon* polygon)
		{
			acadObjId = &polygon->id;
			acadLayer = polygon->id.entity().layer;
			objData = new ObjData(acadObjId);
			kiinteistotunnus = Common.config.SubstTable.rekisteriyksikot.QueryObjDataSubst(kiinteistotunnusStr, objData);
		}

		/// <summary>
		/// Outputs the unit with its markers and boundaries. A unit without kiinteistotunnus is
		/// discarded with all of them; otherwise each child is discarded on its own values.
		/// </summary>
		public unsafe bool AppendToDocument(XmlNode root, XmlDocument xmlDoc)
		{
			if (String.IsNullOrEmpty(kiinteistotunnus))
			{
				stats.rajamerkkiDiscarded += (uint)rajamerkkiList.Count;
				stats.kiinteistorajaDiscarded += (uint)kiinteistorajaList.Count;
				return false;		// Failure - object will be discarded
			}

			XmlElement rekisteriyksikkoXml = Common.AppendElement(root, "Rekisteriyksikko", null);
			Common.AppendElement(rekisteriyksikkoXml, kiinteistotunnusStr, kiinteistotunnus);
			exportedIds->push_back(acadObjId);

			foreach (Rajamerkki rajamerkki in rajamerkkiList)
			{
				if (rajamerkki.AppendToDocument(rekisteriyksikkoXml, xmlDoc))
					exportedIds->push_back(rajamerkki.AcadObjId);
				else
					stats.rajamerkkiDiscarded++;
			}
			foreach (Kiinteistoraja kiinteistoraja in kiinteistorajaList)
			{
				if (kiinteistoraja.AppendToDocument(rekisteriyksikkoXml, xmlDoc))
					exportedIds->push_back(kiinteistoraja.AcadObjId);
				else
					stats.kiinteistorajaDiscarded++;
			}
			return true;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class KaavoitettuAlue
	{
		/// <summary>
		/// Adds the ids of the polygon's islands to interiorIds.
		/// </summary>
		static unsafe void FindInteriorIds(AcMapTopoPolygon* poly)
		{
			interiorIds->insert(interiorIds->end(), poly->islands.begin(), poly->islands.end());
		}

		/// <summary>
		/// Outputs the area at its centroid, unless it is another polygon's island.
		/// </summary>
		public unsafe bool AppendToDocument(XmlNode root, XmlDocument xmlDoc)
		{
			for (int i = 0; i < interiorIds->size(); i++)
				if (Module1.CompareInt64(interiorIds->at(i), &polygon->id) == 0)
					return false;		// An island - object will be discarded

			XmlElement kaavoitettuAlueXml = Common.AppendElement(root, "KaavoitettuAlue", null);
			Common.AppendElement(kaavoitettuAlueXml, "kaavalaji", kaavalajiStr);
			new PisteSijainti(centroid->x, centroid->y).AppendToNode(kaavoitettuAlueXml, xmlDoc);
			exportedIds->push_back(&polygon->id);
			return true;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class Maaraala
	{
		/// <summary>
		/// Fills the parcel from its block: position and the label's maaraalatunnus.
		/// </summary>
		public unsafe void FromDrawing(AcDbObjectId* objId)
		{
			Drawing.Entity block = objId->entity();
			acadObjId = objId;
			p = new PisteSijainti(block.position.x, block.position.y);
			maaraalatunnus = block.label;
		}

		public bool AppendToDocument(XmlNode root, XmlDocument xmlDoc)
		{
			if (String.IsNullOrEmpty(maaraalatunnus))
				return false;		// Failure - object will be discarded

			XmlElement maaraalaXml = Common.AppendElement(root, "Maaraala", null);
			Common.AppendElement(maaraalaXml, "maaraalatunnus", maaraalatunnus);
			Common.AppendElement(maaraalaXml, "saantokirjanMukainen", saantokirjanMukainen);
			p.AppendToNode(maaraalaXml, xmlDoc);
			return true;
		}
	}

  ///////////////////////////////////////////////////////////////////////////

	internal sealed partial class XMLExport
	{
		/// <summary>
		/// Starts the document of an export to the given file
		/// </summary>
		public unsafe XMLExport(String fileName)
		{
			xmlDoc = new XmlDocument();
			xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
			CreateRootElement();
			XmlElement root = xmlDoc.DocumentElement;
			root.Attributes.Append(xmlDoc.CreateAttribute("xmlns", "gml", Common.xmlnsNs)).Value = Common.gmlNs;
			root.Attributes.Append(xmlDoc.CreateAttribute("xmlns", "xsi", Common.xmlnsNs)).Value = Common.xsiNs;
			root.Attributes.Append(xmlDoc.CreateAttribute("xmlns", "xlink", Common.xmlnsNs)).Value = Common.xlinkNs;
			root.SetAttribute("schemaLocation", Common.xsiNs, Common.xmlNs + " " + Common.xsiSchemaLocation);
			root.SetAttribute("irrottavaSovellus", Common.irrottavaSovellus);

			exportedIds = (mh*)Marshal.AllocHGlobal(sizeof(mh));
			*exportedIds = new mh();
			stats = new Stats();
			xmlWriter = new XmlTextWriter(fileName, Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;
		}

		private unsafe Rajamerkki ReadRajamerkkiFromDWG(AcDbObjectId* objId)
		{
			Rajamerkki rajamerkki = new Rajamerkki(new ObjData(objId));
			rajamerkki.FromDrawing(objId);
			return rajamerkki;
		}

		/// <summary>
		/// Each polygon as a unit, with its nodes as markers and its edges as boundaries
		/// </summary>
		public unsafe void ExportRekisteriyksikot(mp* polygonPtrs)
		{
			for (int k = 0; k < polygonPtrs->size(); k++)
			{
				AcMapTopoPolygon* poly = polygonPtrs->at(k);
				Rekisteriyksikko reyk = new Rekisteriyksikko();
				reyk.FromDrawing(poly);
				for (int i = 0; i < poly->nodes.size(); i++)
					reyk.AddRajamerkki(ReadRajamerkkiFromDWG(poly->nodes.at(i)));
				for (int i = 0; i < poly->edges.size(); i++)
				{
					Kiinteistoraja raja = new Kiinteistoraja();
					raja.FromDrawing(poly->edges.at(i));
					reyk.AddKiinteistoraja(raja);
				}
				ExportToXml(reyk);
				Common.progress.Increment(1);
			}
		}

		public unsafe void ExportKaavoitetutAlueet(mp* polygonPtrs, AcMapTopology* topology)
		{
			for (int k = 0; k < polygonPtrs->size(); k++)
			{
				KaavoitettuAlue ka = new KaavoitettuAlue();
				ka.FromDrawing(polygonPtrs->at(k), topology);
				ExportToXml(ka);
				Common.progress.Increment(1);
			}
		}

		public unsafe void ExportMaaraalat(mh* objIds, String saantokirjanMukainen)
		{
			for (int i = 0; i < objIds->size(); i++)
			{
				Maaraala ma = new Maaraala(saantokirjanMukainen);
				ma.FromDrawing(objIds->at(i));
				ExportToXml(ma);
				Common.progress.Increment(1);
			}
		}
	}
