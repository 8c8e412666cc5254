using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using UKTJForms;

	/// <summary>
	/// The export commands. Each reads uktj.config beside the drawing, asks for the topology to
	/// export and writes its objects to the configured XML file, logging the statistics.
	/// </summary>
	internal sealed class FentaNex
	{
		/// <summary>
		/// Mode 0 exports the polygons as register units, 1 the nodes as boundary markers and 2
		/// the edges as property boundaries.
		/// </summary>
		public unsafe void StartReky(int mode)
		{
			AcMapTopology* topology = OpenTopology();
			if (topology == null)
				return;
			XMLExport export = new XMLExport(Common.config.OutputFile);
			if (mode == 0)
			{
				Reading("Luetaan rekisteriyksiköitä...", topology->polygons.size());
				export.ExportRekisteriyksikot(&topology->polygons);
			}
			else if (mode == 1)
			{
				Reading("Luetaan rajamerkkejä...", topology->nodes.size());
				export.ExportRajamerkit(&topology->nodes);
			}
			else
			{
				Reading("Luetaan kiinteistörajoja...", topology->edges.size());
				export.ExportKiinteistorajat(&topology->edges);
			}
			Finish(export);
		}

		public unsafe void StartKaal()
		{
			AcMapTopology* topology = OpenTopology();
			if (topology == null)
				return;
			XMLExport export = new XMLExport(Common.config.OutputFile);
			Reading("Luetaan kaavoitettuja alueita...", topology->polygons.size());
			KaavoitettuAlue.FindInteriors(&topology->polygons);
			export.ExportKaavoitetutAlueet(&topology->polygons, topology);
			Finish(export);
		}

		public unsafe void StartMaal()
		{
			AcMapTopology* topology = OpenTopology();
			if (topology == null)
				return;
			XMLExport export = new XMLExport(Common.config.OutputFile);
			Reading("Luetaan määräaloja...", topology->nodes.size());
			export.ExportMaaraalat(&topology->nodes, Common.config.SubstTable.maaraalat.QueryDefaultValue("saantokirjanMukainen"));
			Finish(export);
		}

		/// <summary>
		/// Loads the settings, shows the progress and asks for the topology. Null when none was
		/// chosen, and then the command stops.
		/// </summary>
		unsafe AcMapTopology* OpenTopology()
		{
			String folder = Path.GetDirectoryName(Drawing.Current.fileName);
			Common.config = new ConfigParser(Path.Combine(folder, "uktj.config"));
			Common.log = new Logging(Common.config.LogFile);
			Common.progress = new ProgressForm.ProgressForm();
			Common.progress.Show();

			ChooseTopology dialog = new ChooseTopology(new ArrayList(Drawing.Current.topologies.Keys));
			if (dialog.ShowDialog() != DialogResult.OK || dialog.GetChosenTopology() == null)
			{
				Common.log.AppendToLog("Topologiaa ei valittu, vientiä ei tehty.", Logging.Severity.INFO);
				Common.progress.Close();
				return null;
			}
			return (AcMapTopology*)Drawing.Current.topologies[dialog.GetChosenTopology()];
		}

		void Reading(String text, int count)
		{
			Common.progress.SetProgressText(text);
			Common.progress.SetMinMax(0, count);
		}

		void Finish(XMLExport export)
		{
			export.WriteToFile();
			export.LogStatistics();
			Common.progress.Close();
		}
	}
