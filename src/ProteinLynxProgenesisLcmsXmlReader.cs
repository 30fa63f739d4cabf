/*
 * Reads an XML export into a lazy stream of peptide search hits, one per candidate charge state.
 * Load parses the whole text up front and turns XML parse failures into InvalidOperationException.
 * ReadHits then walks the ExperimentCollection, Experiment, GelFreeIdentification and PeptideItem
 * elements through nested iterators, passing the run name and protein information down to each
 * peptide. Because every reader after Load is deferred, element contents are only read while the
 * hits are being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MsmsImportExport;

namespace ProteinLynxMsmsImporter {
    public class ProteinLynxProgenesisLcmsXmlReader {
        readonly XDocument document;

        public static ProteinLynxProgenesisLcmsXmlReader Load(System.IO.TextReader reader) {
            try {
                return new ProteinLynxProgenesisLcmsXmlReader(XDocument.Load(reader));
            } catch (XmlException e) {
                // Callers only need to handle one exception type, and the inner exception keeps
                // the parser's detail.
                throw new InvalidOperationException(Properties.Resources.NoValidXml, e);
            }
        }

        ProteinLynxProgenesisLcmsXmlReader(XDocument document) {
            this.document = document;
        }

        public IEnumerable<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> ReadHits() {
            // On an XDocument this matches only the root element, so there is at most one
            // collection.
            foreach (var experimentCollection in document.Elements("ExperimentCollection")) {
                foreach (var hit in ReadExperimentCollection(experimentCollection))
                    yield return hit;
            }
        }

        static IEnumerable<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> ReadExperimentCollection(XContainer experimentCollection) {
            foreach (var experiment in experimentCollection.Elements("Experiment")) {
                foreach (var hit in ReadExperiment(experiment))
                    yield return hit;
            }
        }

        static IEnumerable<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> ReadExperiment(XContainer experiment) {
            var sampleName = experiment.RequiredElement("description").RequiredElement("sampleName");
            // Backslashes become forward slashes so Windows-style paths split on any platform; for
            // example, "C:\data\run01.raw" becomes "run01".
            var runName = System.IO.Path.GetFileNameWithoutExtension(sampleName.Value.Replace('\\', '/'));
            foreach (var proteinElement in experiment.Elements("GelFreeIdentification")) {
                foreach (var hit in ReadProtein(runName, proteinElement))
                    yield return hit;
            }
        }

        static IEnumerable<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> ReadProtein(string runName, XContainer proteinElement) {
            var accession = proteinElement.RequiredElement("Accession").Value;
            var description = proteinElement.OptionalElementText("Description", string.Empty);
            // If no molecular weight is given, -1 is used.
            var mw = proteinElement.OptionalElementNumber("Calculated_molecular_weight", -1);
            var protein = new MsmsImportExport.ProteinInformation(accession, description, mw);
            foreach (var peptideElement in proteinElement.Elements("PeptideItem")) {
                foreach (var hit in ReadPeptide(runName, protein, peptideElement))
                    yield return hit;
            }
        }

        static IEnumerable<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> ReadPeptide(string runName, MsmsImportExport.ProteinInformation protein, XContainer peptideElement) {
            var sequence = peptideElement.RequiredElement("Sequence").Value;
            var score = peptideElement.RequiredElementAsNumber("Score");
            var additionalPeptide = peptideElement.RequiredElement("additional");
            var mz = additionalPeptide.RequiredElementAsNumber("Precursor_mass");
            var averageCharge = additionalPeptide.RequiredElementAsNumber("Weighted_average_charge_state");
            var precursorRT = additionalPeptide.RequiredElementAsNumber("Precursor_retention_time_in_minutes");
            var ppm = additionalPeptide.RequiredElementAsNumber("Precursor_error_in_ppm");
            // Precursor_mass is converted as a singly charged value, and the resulting mass is
            // what the per-charge m/z values below are built from.
            var precursorMass = new MsmsImportExport.MassCharge(mz, 1).MolecularMass;
            // Removes the reported ppm error; for example, mz 1000 with ppm 5 gives 1000 -
            // 5*1000/1000000 = 999.995.
            var mzMeasured = mz - ppm * mz / 1000000;
            var mol = new MsmsImportExport.MassCharge(mzMeasured, 1).MolecularMass;
            var peptide = new MsmsImportExport.PeptideInformation(sequence, mol);
            peptide.AddModifications(Modifications(additionalPeptide, peptide));

            // Each candidate charge yields its own hit, and all of them share the same protein,
            // peptide, score, run and retention time.
            return from z in Charges(averageCharge)
                   let charge = MsmsImportExport.MassCharge.FromMolecularMass(precursorMass, z)
                   select new MsmsImportExport.UntitledPeptideSearchHitWithExactRunName(protein, peptide, score, runName, TimeSpan.FromMinutes(precursorRT), charge);
        }

        static IEnumerable<MsmsImportExport.PeptideModification> Modifications(XContainer additionalPeptide, MsmsImportExport.PeptideInformation peptide) {
            // The flag is set once for the whole peptide and not per Match, so after any
            // C-terminal variable modification, no later Match adds a neutral loss.
            bool hasCTerminalModification = false;
            foreach (var match in additionalPeptide.Elements("Match")) {
                foreach (var modification in match.Elements("Modification")) {
                    // Only variable modifications are returned; every other type is skipped.
                    if (modification.RequiredAttribute("type").Value != "variable")
                        continue;
                    // The position attribute is 1-based and is converted to 0-based here; for
                    // example, 3 becomes 2.
                    var position = (int)modification.RequiredAttributeAsNumber("position") - 1;
                    var deltaMass = modification.Value;
                    hasCTerminalModification |= position == peptide.CTerminal;
                    yield return new MsmsImportExport.PeptideModification(deltaMass, position);
                }
                var type = match.Attribute("Type");
                // A neutral loss is placed at the C-terminus only when no variable modification
                // has already claimed that position.
                if (type != null && type.Value == "match with neutral loss" && !hasCTerminalModification)
                    yield return new MsmsImportExport.PeptideModification("neutral loss", peptide.CTerminal);
            }
        }

        /// <summary>
        /// The weighted average charge can be fractional, so it yields both neighbouring integers;
        /// for example, 2.4 gives 2 and 3, while 3.0 gives only 3.
        /// </summary>
        static IEnumerable<int> Charges(double averageCharge) {
            var floor = (int)Math.Floor(averageCharge);
            var ceiling = (int)Math.Ceiling(averageCharge);
            yield return floor;
            if (floor != ceiling)
                yield return ceiling;
        }
    }
}
