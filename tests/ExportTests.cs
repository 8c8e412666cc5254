/*
 * Runs each export command end to end. OpenDrawing writes a config and a small XML drawing into a
 * new temporary folder and opens the drawing. Run sets a decimal-comma culture, arms
 * Module1Tests.Answer to pick the topology and click the button, runs the command, then loads the
 * XML the command wrote into that folder, and Log reads the log file from the same folder. The
 * config gives the two coordinate bases, the output and log names and the substitution table whose
 * layer, objdata and default entries fill the exported fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// An empty layer value, as for rakenne, leaves the value to the object field or the default;
    /// the expected output shows a non-empty layer value winning over the field, as
    /// tasosijaintitarkkuus stays T although A's field R is O.
    /// </summary>
    const string Config = @"<uktj><XCoordBase>1000</XCoordBase><YCoordBase>2000.5</YCoordBase>
<OutputFile>u.xml</OutputFile><LogFile>u.log</LogFile><SubstTable>
<rajamerkit><layer name='M' key='rajamerkkilaji' value='L'/><layer name='M' key='rakenne' value=''/><layer name='M' key='tasosijaintitarkkuus' value='T'/>
  <objdata key='rakenne' field='R'/><objdata key='tasosijaintitarkkuus' field='R'/><default key='rakenne' value='D'/></rajamerkit>
<kiinteistorajat><layer name='K' key='kiinteistorajalaji' value='1'/><default key='lahdeaineisto' value='S'/></kiinteistorajat>
<rekisteriyksikot><objdata key='kiinteistotunnus' field='KT'/></rekisteriyksikot>
<maaraalat><default key='saantokirjanMukainen' value='true'/></maaraalat></SubstTable></uktj>";

    /// <summary>
    /// The items on layer X and polygon F3, listed as an island of F1, are the ones the tests
    /// expect some commands to reject.
    /// </summary>
    const string DrawingXml = @"<drawing>
<block handle='A' layer='M' x='1.25' y='2.5'><label text='7' x='2.25' y='4.5'/><field name='R' value='O'/></block>
<block handle='B' layer='M' x='10' y='0'/>
<block handle='C' layer='X' x='10' y='10'><label text='P-1' x='10' y='10'/></block>
<polyline handle='2A' layer='K' points='1.25 2.5 10 0'/>
<polyline handle='2B' layer='X' points='10 0 10 10'/>
<topology name='T' nodes='A B C' edges='2A 2B'>
  <polygon handle='F1' layer='U' points='0 0 12 0 12 12 0 12' nodes='A C' edges='2A 2B' islands='F3'><field name='KT' value='1-2-3-4'/></polygon>
  <polygon handle='F2' layer='U' points='12 0 24 0 24 6 12 6' nodes='A B' edges='2A'/>
  <polygon handle='F3' layer='U' points='2 2 4 2 4 4 2 4'/>
</topology></drawing>";

    /// <summary>
    /// OpenDrawing, Run and Log share this field, so Log reads the folder of the latest run; this
    /// holds only because tests in the assembly never run in parallel.
    /// </summary>
    static string folder;

    internal static void OpenDrawing()
    {
        // A new folder for each call keeps an earlier run's output away from the File.Exists check
        // in Run.
        folder = Path.Combine(Path.GetTempPath(), "uktj-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "uktj.config"), Config);
        File.WriteAllText(Path.Combine(folder, "d.xml"), DrawingXml);
        Drawing.Open(Path.Combine(folder, "d.xml"));
    }

    /// <summary>
    /// Runs the command on the test drawing in a decimal-comma culture, answering the topology
    /// choice; gives the XML written, or null when none was.
    /// </summary>
    static XmlDocument Run(Action command, int choice = 1, string button = "OK")
    {
        OpenDrawing();
        // fi-FI writes decimals with a comma, so the dotted numbers asserted below show that the
        // export does not follow the thread culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
        // Answer is armed before the command because the command blocks inside its modal dialog,
        // and the timer clicks from that dialog's message loop.
        Module1Tests.Answer(button, choice);
        command();
        string output = Path.Combine(folder, "u.xml");
        // A cancelled command writes no output file, which reaches the caller as null.
        if (!File.Exists(output))
            return null;
        XmlDocument doc = new XmlDocument();
        doc.Load(output);
        return doc;
    }

    static string Log => File.ReadAllText(Path.Combine(folder, "u.log"));

    static string[] Texts(XmlDocument doc, string name)
    {
        return doc.GetElementsByTagName(name).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
    }

    [Fact]
    public void RekynodesFindsMarkerValuesInOrderAndOffsetsCoordinates()
    {
        XmlDocument doc = Run(Module1.FentaNex_rekynodes_command);
        Assert.Equal(new[] { "L", "L" }, Texts(doc, "rajamerkkilaji"));
        Assert.Equal(new[] { "T", "T" }, Texts(doc, "tasosijaintitarkkuus"));
        // A's field R supplies O; B has no field and gets the default D.
        Assert.Equal(new[] { "O", "D" }, Texts(doc, "rakenne"));
        // Label 7 sits 1 to the right of block A and 2 above it, so siirtymaP is 2 and siirtymaI
        // is 1.
        XmlElement numero = (XmlElement)doc.GetElementsByTagName("numero").Cast<XmlNode>().Single();
        Assert.Equal("7 2 1", numero.InnerText + " " + numero.GetAttribute("siirtymaP") + " " + numero.GetAttribute("siirtymaI"));
        // Each position is y + 2000.5 followed by x + 1000: A at (1.25, 2.5) gives 2003 1001.25,
        // and B at (10, 0) gives 2000.5 1010.
        Assert.Equal(new[] { "2003 1001.25", "2000.5 1010" }, Texts(doc, "gml:pos"));
        Assert.Contains("Rajamerkit: 2 kpl (hylätty 1 kpl)", Log);
    }

    [Fact]
    public void RekyWritesUnitsWithTheirMarkersAndBoundaries()
    {
        XmlDocument doc = Run(Module1.FentaNex_reky_command);
        XmlElement root = doc.DocumentElement;
        Assert.Equal("TietoaKiinteistorekisterinYllapitoon", root.LocalName);
        Assert.Equal(Common.xmlNs, root.NamespaceURI);
        Assert.Equal(Common.gmlNs, root.GetAttribute("xmlns:gml"));
        Assert.Equal(Common.xmlNs + " " + Common.xsiSchemaLocation, root.GetAttribute("schemaLocation", Common.xsiNs));
        XmlNode unit = doc.GetElementsByTagName("Rekisteriyksikko").Cast<XmlNode>().Single();
        Assert.Equal("1-2-3-4", unit["kiinteistotunnus"].InnerText);
        // The unit's children come in this order: identifier, then markers, then boundaries.
        Assert.Equal(new[] { "kiinteistotunnus", "Rajamerkki", "Kiinteistoraja" }, unit.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
        // The units without kiinteistotunnus are dropped, F2 with its two markers and its boundary.
        Assert.Contains("Rekisteriyksiköt: 1 kpl (hylätty 2 kpl)", Log);
        Assert.Contains("Rajamerkit: 1 kpl (hylätty 3 kpl)", Log);
        Assert.Contains("Kiinteistörajat: 1 kpl (hylätty 2 kpl)", Log);
    }

    [Fact]
    public void RekylinesWritesBoundaries()
    {
        XmlDocument doc = Run(Module1.FentaNex_rekylines_command);
        Assert.Equal(new[] { "1" }, Texts(doc, "kiinteistorajalaji"));
        Assert.Equal(new[] { "S" }, Texts(doc, "lahdeaineisto"));
        Assert.Equal(new[] { "2003 1001.25 2000.5 1010" }, Texts(doc, "gml:posList"));
        Assert.Contains("Kiinteistörajat: 1 kpl (hylätty 1 kpl)", Log);
    }

    [Fact]
    public void KaalWritesZonedAreasWithoutIslands()
    {
        XmlDocument doc = Run(Module1.FentaNex_kaal_command);
        // The positions are the polygon centres with the bases added: F1's centre (6, 6) gives
        // 2006.5 1006, and F2's centre (18, 3) gives 2003.5 1018.
        Assert.Equal(new[] { "2150", "2150" }, Texts(doc, "kaavalaji"));
        Assert.Equal(new[] { "2006.5 1006", "2003.5 1018" }, Texts(doc, "gml:pos"));
        Assert.Contains("Kaavoitetut alueet: 2 kpl (hylätty 1 kpl)", Log);
    }

    [Fact]
    public void MaalWritesUnseparatedParcels()
    {
        XmlDocument doc = Run(Module1.FentaNex_maal_command);
        // The identifiers are the label texts of A and C, but the positions come from the block
        // points: A gives 2003 1001.25, not its label point.
        Assert.Equal(new[] { "7", "P-1" }, Texts(doc, "maaraalatunnus"));
        Assert.Equal(new[] { "true", "true" }, Texts(doc, "saantokirjanMukainen"));
        Assert.Equal(new[] { "2003 1001.25", "2010.5 1010" }, Texts(doc, "gml:pos"));
        Assert.Contains("Määräalat: 2 kpl (hylätty 1 kpl)", Log);
    }

    [Fact]
    public void CancelAndThePlaceholderWriteNoXml()
    {
        // A cancelled dialog and a choice at index 0 both write no XML; the log checked afterwards
        // belongs to the second run.
        Assert.Null(Run(Module1.FentaNex_reky_command, 1, "Cancel"));
        Assert.Null(Run(Module1.FentaNex_kaal_command, 0, "OK"));
        Assert.Contains("Topologiaa ei valittu", Log);
    }

    [Fact]
    public void ProgressShowsPercentage()
    {
        using (ProgressForm.ProgressForm progress = new ProgressForm.ProgressForm())
        {
            progress.SetMinMax(0, 200);
            progress.Increment(50);
            // 50 within a 0..200 range is shown as 25%.
            Assert.Contains(progress.Controls.OfType<Label>(), label => label.Text == "25%");
        }
    }
}
