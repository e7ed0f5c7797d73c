/*
 * Loads and writes FPGA programming images made of two byte blocks: an algorithm block and a data
 * block. ReadImage either reads each block from its own raw file, or unpacks a QFW file. A QFW
 * file holds text header lines, then the algo length, then the data length, then both blocks back
 * to back, optionally bitwise inverted. CreateQFW builds such a file from two raw files and always
 * inverts the blocks, so ReadImage with CryptCode true restores the original bytes. The JtagImage
 * result goes to JtagUSBProgrammer, which sends AlgoSize and DataSize to the device before serving
 * chunks of each block.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using Renmeza.Torridon.Bootload.Firmware;

namespace Renmeza.JTAG
{
    //File IO for the JTAG code - deals with QTL####.qfw prpoduct images

    public class JtagImage
    {

        /// <summary>
        /// Algorithm block; stays null until a reader fills it.
        /// </summary>
        public byte[] Algo;
        public byte[] Data;

        public JtagImage()
        {
            Data = null;
            Algo = null;
        }

        /// <summary>
        /// Null reads as 0, so callers can pass a size without checking for null first.
        /// </summary>
        public int DataSize
        {
            get
            {
                if (Data == null) return 0;
                else return Data.Length;
            }
        }
        public int AlgoSize
        {
            get
            {
                if (Algo == null) return 0;
                else return Algo.Length;
            }
        }
    }//Class JtagImage

    //File IO for the JTAG code - deals with QTL####.qfw prpoduct images
    public class QfwFpgaReader
    {

        /// <summary>
        /// Reads two raw files whole into Data and Algo. Any failure, including a missing path, is
        /// swallowed and gives a null result, so callers check for null instead of catching.
        /// </summary>
        public static JtagImage ReadImage(string DataFilePath, string AlgoFilePath)
        {
            FileInfo fileInfo;

            JtagImage Image = null;

            try
            {
                Image = new JtagImage();

                //Check input files
                if ((File.Exists(DataFilePath) == false) || (File.Exists(AlgoFilePath) == false)) throw new Exception("One or more input file paths are invalid");

                //Read data file
                fileInfo = new FileInfo(DataFilePath);
                FileStream FileReadStream = new FileStream(DataFilePath, FileMode.Open, FileAccess.Read);
                Image.Data = new byte[fileInfo.Length];
                BinaryReader br = new BinaryReader(FileReadStream);
                // The length is cast to int, so each file must fit in a single array.
                br.Read(Image.Data, 0, (int)fileInfo.Length);
                br.Close();

                //Read algo file
                fileInfo = new FileInfo(AlgoFilePath);
                FileReadStream = new FileStream(AlgoFilePath, FileMode.Open, FileAccess.Read);
                Image.Algo = new byte[fileInfo.Length];
                br = new BinaryReader(FileReadStream);
                br.Read(Image.Algo, 0, (int)fileInfo.Length);
                br.Close();

            }

            catch
            {
                Image = null;
            }

            return Image;

        }//ReadImage
        /// <summary>
        /// Reads the first three text lines of a QFW file as the version, product and option header
        /// lines and parses them. ReadLine returns null past the end, so a file shorter than three
        /// lines fails inside the parse and gives null.
        /// </summary>
        static FWHeaderInfo GetQfwDetails(string Path)
        {
            StreamReader sToRead = null;
            FWHeaderInfo info = null;

            try
            {
                sToRead = new StreamReader(Path);
                string line = sToRead.ReadLine();
                string products = sToRead.ReadLine();
                string options = sToRead.ReadLine();
                info = FWHeaderInfo.ParseRenmezaFWHeader(line, products, options);
            }
            catch
            {
                info = null;
            }
            finally
            {
                if (sToRead != null) sToRead.Close();
            }

            return info;

        }//GetQfwDetails

        /// <summary>
        /// Unpacks a QFW file. ImageOffset adds up the byte length of each text line that is read,
        /// so the binary reader can seek straight past the text to the algo block; the data block
        /// follows directly after it.
        /// </summary>
        public static JtagImage ReadImage(string QfwFilePath, bool CryptCode)
        {
            long ImageOffset = 0;

            JtagImage QfwImage = null;
            StreamReader Reader = null;
            try
            {
                QfwImage = new JtagImage();

                //Pass the 3 initial String lines just to get past them
                Reader = new StreamReader(QfwFilePath);
                // Each line counts as its characters plus 2 for a CRLF terminator. This assumes
                // CRLF endings and one byte per character, as CreateQFW writes them.
                ImageOffset += Reader.ReadLine().Length + 2;
                ImageOffset += Reader.ReadLine().Length + 2;
                ImageOffset += Reader.ReadLine().Length + 2;

                //Get the algo and data lengths from the next two lines
                Reader.BaseStream.Position = 0;
                string sLine = Reader.ReadLine();
                // Parsed with the "en" culture so the digits read the same whatever the machine's
                // locale.
                int AlgoLength = Convert.ToInt32(sLine, CultureInfo.GetCultureInfo("en"));
                ImageOffset += sLine.Length + 2;
                sLine = Reader.ReadLine();
                int DataLength = Convert.ToInt32(sLine, CultureInfo.GetCultureInfo("en"));
                ImageOffset += sLine.Length + 2;
                Reader.Close();

                //Pull out and read the images
                QfwImage.Algo = new byte[AlgoLength];

                BinaryReader br = new BinaryReader(new FileStream(QfwFilePath, FileMode.Open, FileAccess.Read));
                br.BaseStream.Position = ImageOffset;

                //Algo
                br.Read(QfwImage.Algo, 0, AlgoLength);
                // Inversion undoes itself: CreateQFW stores 0x3C as 0xC3, and this loop turns it
                // back into 0x3C.
                if (CryptCode == true)
                {
                    for (int c = 0; c < AlgoLength; c++) QfwImage.Algo[c] = (byte)~QfwImage.Algo[c];
                }

                //Data
                QfwImage.Data = new byte[DataLength];
                br.Read(QfwImage.Data, 0, DataLength);
                if (CryptCode == true)
                {
                    for (int c = 0; c < DataLength; c++) QfwImage.Data[c] = (byte)~QfwImage.Data[c];
                }

                br.Close();
            }

            catch
            {
                // Any I/O, parse or seek failure gives null.
                QfwImage = null;
            }
            finally
            {
                // Closes the text reader if an exception was thrown before its explicit Close.
                if (Reader != null) Reader.Close();
            }

            return QfwImage;

        }

        /// <summary>
        /// Writes a QFW file in this order: two header lines (defaults when null), a fixed target
        /// line, the algo length, the data length, then the inverted algo and data blocks. Returns
        /// false on any failure.
        /// </summary>
        public static bool CreateQFW(string AlgoFile, string DataFile, string QfwOutputFile, string Header1, string Header2)
        {
            bool Return = false;
            Stream InputA = null, InputD = null, Output = null;

            try
            {

                FileInfo fileInfo;
                fileInfo = new FileInfo(DataFile);
                long fileSizeD = fileInfo.Length;
                fileInfo = new FileInfo(AlgoFile);
                long fileSizeA = fileInfo.Length;

                InputA = new FileStream(AlgoFile, FileMode.Open, FileAccess.Read);
                BinaryReader brAlgo = new BinaryReader(InputA);
                InputD = new FileStream(DataFile, FileMode.Open, FileAccess.Read);
                BinaryReader brData = new BinaryReader(InputD);
                Output = new FileStream(QfwOutputFile, FileMode.Create);
                BinaryWriter bwOut = new BinaryWriter(Output);

                //Write header lines
                string zLine;
                // A caller-supplied header is written exactly as given, so it must end with its
                // own CRLF. Otherwise it merges with the next line, and ReadImage's line counting
                // no longer matches.
                if (Header1 == null) zLine = "1,1.00,2.5" + "\" HS Drive Card" + "\r\n"; else zLine = Header1;
                byte[] lineBytes = Encoding.ASCII.GetBytes(zLine);
                bwOut.Write(lineBytes, 0, lineBytes.Length);

                if (Header2 == null) zLine = "QTL1177" + "\r\n"; else zLine = Header2;
                lineBytes = Encoding.ASCII.GetBytes(zLine);
                bwOut.Write(lineBytes, 0, lineBytes.Length);

                // CryptCode is fixed to true because both blocks below are always inverted.
                zLine = "Target" + "=" + "FPGA" + "," + "CryptCode" + "=" + "true" + "\r\n";
                lineBytes = Encoding.ASCII.GetBytes(zLine);
                bwOut.Write(lineBytes, 0, lineBytes.Length);

                //Write algo and data lengths
                zLine = fileSizeA.ToString() + "\r\n";
                // The lengths are written as decimal text; ReadImage reads them back to size its
                // buffers.
                lineBytes = Encoding.ASCII.GetBytes(zLine);
                bwOut.Write(lineBytes, 0, lineBytes.Length);
                zLine = fileSizeD.ToString() + "\r\n";
                lineBytes = Encoding.ASCII.GetBytes(zLine);
                bwOut.Write(lineBytes, 0, lineBytes.Length);

                //Write crypted algo
                byte[] rData = new byte[(int)fileSizeA];
                brAlgo.Read(rData, 0, (int)fileSizeA);
                // Example: algo bytes 0x00, 0xFF, 0x3C are written as 0xFF, 0x00, 0xC3.
                for (int c = 0; c < fileSizeA; c++) rData[c] = (byte)~rData[c];
                bwOut.Write(rData, 0, (int)fileSizeA);

                //Write crypted data
                rData = new byte[(int)fileSizeD];
                brData.Read(rData, 0, (int)fileSizeD);
                for (int c = 0; c < fileSizeD; c++) rData[c] = (byte)~rData[c];
                bwOut.Write(rData, 0, (int)fileSizeD);

                //Done
                brAlgo.Close();
                brData.Close();
                bwOut.Close();
                Return = true;

            }
            catch
            {
                Return = false;
            }
            finally
            {
                // On success the streams are already closed through their readers and writer; on
                // failure this releases any file left open.
                if (InputA != null) InputA.Close();
                if (InputD != null) InputD.Close();
                if (Output != null) Output.Close();
            }


            return Return;
        }//CreateQFW

    }//QfwFpgaReader
}//namespace
