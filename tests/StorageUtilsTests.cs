/*
 * Checks that successive addToImport calls append to the default import file rather than overwrite
 * it; the file is deleted first, so text from earlier runs cannot affect the result.
 */
using System.IO;
using storageUtils;
using Xunit;

namespace app2.Tests
{
    public class StorageUtilsTests
    {
        [Fact]
        public void ImportDataIsAddedToWhatWasImportedBefore()
        {
            FileInfo imports = FileUtilsLib.prepareImporsDefaultFI();
            imports.Delete();

            Assert.True(FileUtilsLib.addToImport("první;"));
            Assert.True(FileUtilsLib.addToImport("druhý;"));

            using (StreamReader sr = FileUtilsLib.loadImportedData(null))
            {
                Assert.Equal("první;druhý;", sr.ReadToEnd());
            }
        }
    }
}
