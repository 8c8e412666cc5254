// Stand-in for the CAD host (AutoCAD Map, through ObjectARX and the Map API): the current
// drawing, held in memory and opened from a plain XML file (see the README), with its blocks,
// polylines, object data and topologies, and the few CAD types and functions the code calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

internal struct AcGePoint3d { public double x, y, z; }
internal struct AcRxClass { }

/// <summary>An entity's id: its handle in the drawing.</summary>
internal struct AcDbObjectId
{
    /// <summary>
    /// Here the handle alone is the id, and it stays the same between runs; in ObjectARX an object
    /// id is a per-session value kept apart from the persistent handle, which is reached through
    /// the database.
    /// </summary>
    public long handle;

    public Drawing.Entity entity()
    {
        return Drawing.Current.entities[handle];
    }
}

internal static class d
{
    /// <summary>A 64-bit old id.</summary>
    internal struct eg { public long id; }
}

/// <summary>An opened entity.</summary>
internal struct AcDbEntity { public AcDbObjectId id; }

internal struct AcMapTopology
{
    public mh nodes;
    public mh edges;
    public mp polygons;
}

internal unsafe struct AcMapTopoPolygon
{
    public AcDbObjectId id;
    public mh nodes;
    public mh edges;
    public mh islands;

    /// <summary>The area centroid of the polygon's outline.</summary>
    public void getCentroid(AcGePoint3d* centroid)
    {
        AcGePoint3d[] p = id.entity().points;
        double area = 0, x = 0, y = 0;
        for (int i = 0; i < p.Length; i++)
        {
            AcGePoint3d a = p[i], b = p[(i + 1) % p.Length];
            double cross = a.x * b.y - b.x * a.y;
            area += cross / 2;
            x += (a.x + b.x) * cross;
            y += (a.y + b.y) * cross;
        }
        Module1.SetPoint(centroid, x / (6 * area), y / (6 * area), 0);
    }
}

/// <summary>The drawing open in the host.</summary>
internal sealed unsafe class Drawing
{
    /// <summary>A block, a polyline or a topology's polygon.</summary>
    public sealed class Entity
    {
        public string kind;
        public string layer;
        public AcGePoint3d position;
        public string label;
        public AcGePoint3d labelPosition;
        public AcGePoint3d[] points;
        public Dictionary<string, string> fields = new Dictionary<string, string>();
    }

    public static Drawing Current;
    public readonly string fileName;
    public readonly Dictionary<long, Entity> entities = new Dictionary<long, Entity>();
    /// <summary>The AcMapTopology* of each topology, by name.</summary>
    public readonly Dictionary<string, IntPtr> topologies = new Dictionary<string, IntPtr>();

    public static void Open(string fileName)
    {
        Current = new Drawing(fileName);
    }

    Drawing(string fileName)
    {
        this.fileName = Path.GetFullPath(fileName);
        XmlDocument doc = new XmlDocument();
        doc.Load(fileName);
        foreach (XmlElement e in doc.DocumentElement.SelectNodes("block|polyline|topology/polygon"))
            entities[Handle(e.GetAttribute("handle"))] = Read(e);
        foreach (XmlElement t in doc.DocumentElement.SelectNodes("topology"))
        {
            AcMapTopology* topology = (AcMapTopology*)Module1.malloc((ulong)sizeof(AcMapTopology));
            *topology = new AcMapTopology();
            Ids(t, "nodes", &topology->nodes);
            Ids(t, "edges", &topology->edges);
            foreach (XmlElement p in t.SelectNodes("polygon"))
            {
                AcMapTopoPolygon* polygon = (AcMapTopoPolygon*)Module1.malloc((ulong)sizeof(AcMapTopoPolygon));
                *polygon = new AcMapTopoPolygon();
                polygon->id.handle = Handle(p.GetAttribute("handle"));
                Ids(p, "nodes", &polygon->nodes);
                Ids(p, "edges", &polygon->edges);
                Ids(p, "islands", &polygon->islands);
                topology->polygons.push_back(polygon);
            }
            topologies[t.GetAttribute("name")] = (IntPtr)topology;
        }
    }

    static long Handle(string hex)
    {
        return Convert.ToInt64(hex, 16);
    }

    static void Ids(XmlElement e, string attribute, mh* ids)
    {
        foreach (string hex in e.GetAttribute(attribute).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
            AcDbObjectId id = new AcDbObjectId { handle = Handle(hex) };
            ids->push_back(&id);
        }
    }

    static Entity Read(XmlElement e)
    {
        Entity entity = new Entity { kind = e.LocalName, layer = e.GetAttribute("layer") };
        if (e.HasAttribute("x"))
            entity.position = Point(e);
        XmlElement label = e["label"];
        if (label != null)
        {
            entity.label = label.GetAttribute("text");
            entity.labelPosition = Point(label);
        }
        foreach (XmlElement field in e.SelectNodes("field"))
            entity.fields[field.GetAttribute("name")] = field.GetAttribute("value");
        if (e.HasAttribute("points"))
        {
            string[] numbers = e.GetAttribute("points").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            entity.points = new AcGePoint3d[numbers.Length / 2];
            for (int i = 0; i < entity.points.Length; i++)
                entity.points[i] = new AcGePoint3d { x = Number(numbers[2 * i]), y = Number(numbers[2 * i + 1]) };
        }
        return entity;
    }

    static AcGePoint3d Point(XmlElement e)
    {
        return new AcGePoint3d { x = Number(e.GetAttribute("x")), y = Number(e.GetAttribute("y")) };
    }

    static double Number(string text)
    {
        return double.Parse(text, CultureInfo.InvariantCulture);
    }
}

internal partial class Module1
{
    internal static unsafe void SetPoint(AcGePoint3d* p, double x, double y, double z)
    {
        p->x = x;
        p->y = y;
        p->z = z;
    }

    internal static unsafe void SetPoint(AcGePoint3d* p, AcGePoint3d* other)
    {
        *p = *other;
    }

    /// <summary>The null id.</summary>
    internal static unsafe void SetNull(AcDbObjectId* id)
    {
        id->handle = 0;
    }

    /// <summary>The id of a 64-bit old id.</summary>
    internal static unsafe void SetFromOldId(AcDbObjectId* id, long* oldId)
    {
        // The old id is stored as the handle; in ObjectARX an old id is the object id's own
        // integer form, which names the same object only within one session.
        id->handle = *oldId;
    }

    /// <summary>True when the entity is a curve; in this drawing, a polyline.</summary>
    internal static unsafe bool IsCurve(AcDbEntity* e, bool allowArcs)
    {
        // allowArcs is ignored, and only entities read as polyline count; in AutoCAD the curve
        // class also covers lines, arcs, circles, ellipses and splines.
        return e->id.entity().kind == "polyline";
    }
}
