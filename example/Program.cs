// Does the importing program's part: loads the export named by the first argument and prints its hits.
using ProteinLynxMsmsImporter;

using var file = File.OpenText(args[0]);
foreach (var hit in ProteinLynxProgenesisLcmsXmlReader.Load(file).ReadHits()) {
    var modifications = string.Join(" ", hit.Peptide.Modifications.Select(m => $"{m.Modification}@{m.Position}"));
    Console.WriteLine(FormattableString.Invariant(
        $"{hit.RunName} rt={hit.RetentionTime} z={hit.Charge.Charge} m/z={hit.Charge.Mz:F4} score={hit.Score} {hit.Protein.Accession} {hit.Peptide.Sequence} {modifications}"));
}
