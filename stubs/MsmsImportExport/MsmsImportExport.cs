// Stand-in for the importing program's import/export library, which can't be had here. It holds
// only the members the reader calls, plus read-only properties for what each constructor is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace MsmsImportExport {
    public class MassCharge {
        const double ProtonMass = 1.007276;

        public MassCharge(double mz, int charge) {
            Mz = mz;
            Charge = charge;
        }

        public double Mz { get; }
        public int Charge { get; }
        public double MolecularMass => (Mz - ProtonMass) * Charge;

        public static MassCharge FromMolecularMass(double mass, int charge) {
            return new MassCharge(mass / charge + ProtonMass, charge);
        }
    }

    public class ProteinInformation {
        public ProteinInformation(string accession, string description, double molecularWeight) {
            Accession = accession;
            Description = description;
            MolecularWeight = molecularWeight;
        }

        public string Accession { get; }
        public string Description { get; }
        public double MolecularWeight { get; }
    }

    public class PeptideInformation {
        readonly List<PeptideModification> modifications = new List<PeptideModification>();

        public PeptideInformation(string sequence, double mass) {
            Sequence = sequence;
            Mass = mass;
        }

        public string Sequence { get; }
        public double Mass { get; }
        public int CTerminal => Sequence.Length - 1;
        public IReadOnlyList<PeptideModification> Modifications => modifications;

        public void AddModifications(IEnumerable<PeptideModification> added) {
            modifications.AddRange(added);
        }
    }

    public class PeptideModification {
        /// <param name="modification">A delta mass, or a name such as "neutral loss".</param>
        public PeptideModification(string modification, int position) {
            Modification = modification;
            Position = position;
        }

        public string Modification { get; }
        public int Position { get; }
    }

    public class UntitledPeptideSearchHitWithExactRunName {
        public UntitledPeptideSearchHitWithExactRunName(ProteinInformation protein, PeptideInformation peptide, double score, string runName, TimeSpan retentionTime, MassCharge charge) {
            Protein = protein;
            Peptide = peptide;
            Score = score;
            RunName = runName;
            RetentionTime = retentionTime;
            Charge = charge;
        }

        public ProteinInformation Protein { get; }
        public PeptideInformation Peptide { get; }
        public double Score { get; }
        public string RunName { get; }
        public TimeSpan RetentionTime { get; }
        public MassCharge Charge { get; }
    }

    public static class XmlExtensions {
        public static XElement RequiredElement(this XContainer container, string name) {
            return container.Element(name) ?? throw Missing("element", name, container);
        }

        public static double RequiredElementAsNumber(this XContainer container, string name) {
            return Number(container.RequiredElement(name).Value);
        }

        public static string OptionalElementText(this XContainer container, string name, string defaultValue) {
            return container.Element(name)?.Value ?? defaultValue;
        }

        public static double OptionalElementNumber(this XContainer container, string name, double defaultValue) {
            var element = container.Element(name);
            return element == null ? defaultValue : Number(element.Value);
        }

        public static XAttribute RequiredAttribute(this XElement element, string name) {
            return element.Attribute(name) ?? throw Missing("attribute", name, element);
        }

        public static double RequiredAttributeAsNumber(this XElement element, string name) {
            return Number(element.RequiredAttribute(name).Value);
        }

        static double Number(string text) {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        static InvalidOperationException Missing(string kind, string name, XContainer container) {
            var where = container is XElement element ? element.Name.ToString() : "document";
            return new InvalidOperationException($"Required {kind} '{name}' is missing in '{where}'.");
        }
    }
}
