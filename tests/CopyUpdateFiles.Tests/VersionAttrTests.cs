/*
 * Checks how VersionAttr parses and orders four-part versions, including null. Also checks that
 * GetVersionFromXml reads the version from the root element's attribute only.
 */
using System.IO;
using Xunit;

namespace CopyUpdateFiles.Tests
{
    public class VersionAttrTests : PatchFolderTest
    {
        [Fact]
        public void ParseAndOrderVersions()
        {
            // A comma works as a separator, and missing parts become zero.
            Assert.Equal("2.1.0.0", VersionAttr.Parse("2,1").ToString());
            Assert.True(VersionAttr.IsNewer(VersionAttr.Parse("1.2.3.5"), VersionAttr.Parse("1.2.3.4")));
            Assert.False(VersionAttr.IsNewer(VersionAttr.Parse("1.9.9.9"), VersionAttr.Parse("2.0")));
            // Parts are compared from the left: 1.2.4 against 1.3 stops at 2 < 3, so it is not
            // newer.
            Assert.False(VersionAttr.IsNewer(VersionAttr.Parse("1.2.4"), VersionAttr.Parse("1.3")));
            // Null counts as older than any version, even 0.
            Assert.False(VersionAttr.IsNewer(null, VersionAttr.Parse("0")));
            Assert.True(VersionAttr.IsNewer(VersionAttr.Parse("0"), null));
            Assert.True(VersionAttr.IsSameVersion(null, null));
            // The fourth part alone is enough to make versions differ.
            Assert.False(VersionAttr.IsSameVersion(VersionAttr.Parse("1.0.0.1"), VersionAttr.Parse("1.0.0.0")));
        }

        [Fact]
        public void GetVersionFromXmlReadsTheRootAttributeIgnoringCase()
        {
            UpdateFile updateFile = new UpdateFile();
            // The lowercase root attribute is matched, while the child's attribute is ignored.
            WriteFile(Path.Combine(PatchFolder, "lower.xml"), "<root copyfilecheckver=\"3.4\"><child CopyFileCheckVer=\"9\"/></root>");
            WriteFile(Path.Combine(PatchFolder, "none.xml"), "<root><child CopyFileCheckVer=\"9\"/></root>");

            Assert.Equal("3.4.0.0", updateFile.GetVersionFromXml(Path.Combine(PatchFolder, "lower.xml")).ToString());
            Assert.Null(updateFile.GetVersionFromXml(Path.Combine(PatchFolder, "none.xml")));
            // A missing file yields null.
            Assert.Null(updateFile.GetVersionFromXml(Path.Combine(PatchFolder, "missing.xml")));
        }
    }
}
