/*
 * Tests for the firmware header and file code: FWHeaderInfo parsing, product compatibility and
 * option lookup, then building .qfw files from an Intel hex file and from FPGA algorithm and data
 * files and reading them back. Each file test writes its inputs with TempFile, makes the output,
 * and checks it against the inputs through the library's own readers, so each of these tests
 * depends only on what it writes itself.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Renmeza.JTAG;
using Renmeza.Torridon.Bootload.Firmware;
using Xunit;

namespace Tests
{
    public class FirmwareFileTests
    {
        /// <summary>
        /// Every test file lands in one shared folder under the system temp path; CreateDirectory
        /// does nothing if the folder exists, and the writes below overwrite files left from
        /// earlier runs.
        /// </summary>
        static string TempFile(string Name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "torridon-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Name);
        }

        [Fact]
        public void HeaderParseAcceptsFormatsOneAndTwoOnly()
        {
            // The space after the comma in the product line is trimmed, as the assertion on
            // CompatibleProducts shows.
            var info = FWHeaderInfo.ParseRenmezaFWHeader("2,1.5,Power module", "QTL1999, QTL2000-AB", "CryptCode=true, Target=FPGA");
            Assert.Equal(2, info.HeaderVersion);
            Assert.Equal(1.5f, info.FirmwareVersion);
            Assert.Equal("Power module", info.FirmwareDescrip);
            Assert.Equal(new[] { "QTL1999", "QTL2000-AB" }, info.CompatibleProducts);
            Assert.NotNull(FWHeaderInfo.ParseRenmezaFWHeader("1,1.0,x", "QTL1", "a=b"));
            // Header format 3 is refused with null, and so is a first line with fewer than its
            // three fields.
            Assert.Null(FWHeaderInfo.ParseRenmezaFWHeader("3,1.0,x", "QTL1", "a=b"));
            Assert.Null(FWHeaderInfo.ParseRenmezaFWHeader("1,1.0", "QTL1", "a=b"));
        }

        [Fact]
        public void CompatibilityFollowsPrefixCarrierAndWildcard()
        {
            var info = FWHeaderInfo.ParseRenmezaFWHeader("1,1.0,x", "QTL1999,QTL2000-AB", "");
            // A bare number matches without its "QTL" prefix, a suffixed part matches only its own
            // suffix (QTL2000-AB but not QTL2000 or QTL2000-CD), and "-??" matches any suffix on a
            // listed base number.
            Assert.True(info.IsCompatible("1999"));
            Assert.True(info.IsCompatible("QTL1999"));
            Assert.False(info.IsCompatible("QTL2000"));
            Assert.True(info.IsCompatible("QTL2000-AB"));
            Assert.False(info.IsCompatible("QTL2000-CD"));
            Assert.True(info.IsCompatible("QTL2000-??"));
            Assert.True(info.IsCompatible("1999-??"));
            Assert.False(info.IsCompatible("QTL3000-??"));
        }

        [Fact]
        public void OptionsAreFoundRegardlessOfCaseAndHeaderStringsRoundTrip()
        {
            var info = FWHeaderInfo.ParseRenmezaFWHeader("1,2,Desc", "QTL1,QTL2", "CryptCode=true,Target=FPGA");
            Assert.Equal("true", info.GetOption("cryptcode"));
            Assert.Equal("FPGA", info.GetOption("TARGET"));
            Assert.Null(info.GetOption("Missing"));
            // GetHeaderStrings gives back the three lines exactly as they were parsed, including
            // the original case of the option names.
            Assert.Equal(new[] { "1,2,Desc", "QTL1,QTL2", "CryptCode=true,Target=FPGA" }, info.GetHeaderStrings());

            // A one-character option name and an empty options line are kept, and the version is
            // written as it is read whatever the culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                info = FWHeaderInfo.ParseRenmezaFWHeader("1,1.5,Desc", "QTL1", "a=b");
                Assert.Equal("b", info.GetOption("a"));
                Assert.Equal(new[] { "1,1.5,Desc", "QTL1", "a=b" }, info.GetHeaderStrings());
                // An empty options line is written back as an empty third line, not dropped.
                Assert.Equal(new[] { "1,1.5,Desc", "QTL1", "" }, FWHeaderInfo.ParseRenmezaFWHeader("1,1.5,Desc", "QTL1", "").GetHeaderStrings());
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests
                // running under German number formatting.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HexFileBecomesQfwPlainOrCrypted()
        {
            string hex = TempFile("fw.hex");
            // Eighteen data records (0x00 to 0x11), each carrying its index as a data byte, so
            // that every line differs and a changed record can be located by its index.
            var lines = Enumerable.Range(0, 0x12).Select(i => ":10000000" + i.ToString("X2") + "A5").ToList();
            lines.Add(":00000001");
            File.WriteAllLines(hex, lines);

            string plain = TempFile("plain.qfw");
            var header = FWHeaderInfo.ParseRenmezaFWHeader("1,1,Plain", "QTL1", "Target=CPU");
            Assert.True(FwQfwFile.CreateFile(hex, header, plain));
            // The plain file is the three header lines followed by the hex lines unchanged.
            Assert.Equal(header.GetHeaderStrings().Concat(lines), File.ReadAllLines(plain));

            string crypted = TempFile("crypted.qfw");
            header = FWHeaderInfo.ParseRenmezaFWHeader("1,1,Crypt", "QTL1", "CryptCode=true");
            Assert.True(FwQfwFile.CreateFile(hex, header, crypted));
            // Skip(3) drops the header lines, so body[i] lines up with lines[i].
            string[] body = File.ReadAllLines(crypted).Skip(3).ToArray();
            // Record 0x0F is still unchanged and record 0x10 is altered, while the end record 0x12
            // stays as written.
            Assert.Equal(lines[0x0F], body[0x0F]);
            Assert.Equal(":10000000EF5A", body[0x10]);
            Assert.Equal(":00000001", body[0x12]);

            Assert.Equal("Crypt", FWHeaderInfo.GetQfwDetails(crypted).FirmwareDescrip);
        }

        [Fact]
        public void FpgaQfwRoundTripsAlgoAndData()
        {
            string algo = TempFile("algo.bin"), data = TempFile("data.bin"), qfw = TempFile("fpga.qfw");
            byte[] algoBytes = { 1, 2, 3, 0xFF };
            byte[] dataBytes = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(algo, algoBytes);
            File.WriteAllBytes(data, dataBytes);

            Assert.True(QfwFpgaReader.CreateQFW(algo, data, qfw, null, null));
            JtagImage image = QfwFpgaReader.ReadImage(qfw, true);
            Assert.Equal(algoBytes, image.Algo);
            Assert.Equal(dataBytes, image.Data);
            Assert.Equal("FPGA", FWHeaderInfo.GetQfwDetails(qfw).GetOption("Target"));

            // This overload reads the raw data and algorithm files directly, and it gives null
            // when the algorithm file does not exist.
            JtagImage raw = QfwFpgaReader.ReadImage(data, algo);
            Assert.Equal(300, raw.DataSize);
            Assert.Equal(algoBytes, raw.Algo);
            Assert.Null(QfwFpgaReader.ReadImage(data, TempFile("missing.bin")));
        }
    }
}
