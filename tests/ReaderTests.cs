/*
 * Covers the reader from the outside: one test feeds it malformed XML, and the others read
 * sample.xml or a copy of it with one piece cut out. Read parses a string and turns the hits into
 * a list, so any exception thrown while the hits are read comes out inside the call.
 */
using System.Xml;
using ProteinLynxMsmsImporter;
using Xunit;

public class ReaderTests {
    static List<MsmsImportExport.UntitledPeptideSearchHitWithExactRunName> Read(string xml) {
        return ProteinLynxProgenesisLcmsXmlReader.Load(new StringReader(xml)).ReadHits().ToList();
    }

    /// <summary>
    /// The sample is read once from the working directory, so sample.xml must be copied next to the
    /// test binaries.
    /// </summary>
    static readonly string sample = File.ReadAllText("sample.xml");

    [Fact]
    public void MalformedXmlThrowsWithTheResourceMessage() {
        // An unclosed root element makes the XML parser fail, and the reader is expected to wrap
        // that XmlException.
        var e = Assert.Throws<InvalidOperationException>(() => Read("<ExperimentCollection>"));
        Assert.Equal("The input is not a valid XML document.", e.Message);
        Assert.IsType<XmlException>(e.InnerException);
    }

    [Fact]
    public void ReadsOneHitPerLikelyCharge() {
        var hits = Read(sample);
        Assert.Equal(new[] { "run1", "run1", "run2" }, hits.Select(h => h.RunName));
        Assert.Equal(new[] { 2, 3, 2 }, hits.Select(h => h.Charge.Charge));
        // m/z from the uncorrected precursor mass 500, the peptide mass corrected by 10 ppm
        Assert.Equal(250.503638, hits[0].Charge.Mz, 6);
        // Both expected values equal (500 - 1.007276) / z + 1.007276, for example 498.992724 / 3 +
        // 1.007276 = 167.338184.
        Assert.Equal(167.338184, hits[1].Charge.Mz, 6);
        // 498.987724 is 500 less 10 ppm of it (0.005), then less 1.007276.
        Assert.Equal(498.987724, hits[0].Peptide.Mass, 6);
        Assert.Equal(TimeSpan.FromMinutes(12.5), hits[0].RetentionTime);
        Assert.Equal(42.5, hits[0].Score);
        Assert.Equal(69293.4, hits[0].Protein.MolecularWeight);
        Assert.Equal("", hits[2].Protein.Description);
        Assert.Equal(-1, hits[2].Protein.MolecularWeight);
    }

    [Fact]
    public void ReadsVariableModificationsAndTheNeutralLossMarker() {
        var hits = Read(sample);
        // the fixed one is skipped; a variable one on the C-terminal residue keeps the marker off
        var first = Assert.Single(hits[0].Peptide.Modifications);
        Assert.Equal(("79.966", 7), (first.Modification, first.Position));
        Assert.Equal(new[] { ("42.011", 0), ("neutral loss", 6) },
            hits[2].Peptide.Modifications.Select(m => (m.Modification, m.Position)));
    }

    [Theory]
    [InlineData("<Score>30</Score>", "Score")]
    [InlineData(" position=\"1\"", "position")]
    public void MissingRequiredElementOrAttributeStopsTheRead(string removed, string name) {
        // Replace cuts every occurrence of the text, not just the first, and gives a new string,
        // so the shared sample stays whole.
        var e = Assert.Throws<InvalidOperationException>(() => Read(sample.Replace(removed, "")));
        Assert.Contains($"'{name}'", e.Message);
    }
}
