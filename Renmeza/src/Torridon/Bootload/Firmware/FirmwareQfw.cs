/*
 * Describes and builds firmware QFW files. FWHeaderInfo holds the three header lines: format
 * number, version and description; a comma list of compatible products; and a comma list of
 * name=value options, each kept as an OptionString. ParseRenmezaFWHeader and GetQfwDetails turn
 * those lines into an object, and GetHeaderStrings turns one back into lines. IsCompatible and
 * GetOption answer questions about a parsed header. FwQfwFile.CreateFile writes the header lines
 * followed by an Intel HEX file, inverting the data part of later records when the CryptCode
 * option asks for it.
 */
using System;
using System.Linq;
using System.IO;
using Renmeza.Torridon.Bootload.Firmware;


namespace Renmeza.Torridon.Bootload.Firmware
{
    public class OptionString
    {
        public OptionString(string Name, string Setting)
        {
            this.Name = Name;
            this.Setting = Setting;
        }
        /// <summary>
        /// Splits on the last '=', so "a=b=c" gives Name "a=b" and Setting "c". A missing '=' or
        /// one at index 0 throws, so every option built here has a non-empty name.
        /// </summary>
        public OptionString(string Option)
        {
            int equals = Option.LastIndexOf("=");
            if (equals < 1) throw new ArgumentException("Option string corrupt", Option);
            Name = Option.Substring(0, equals);
            Setting = Option.Substring(equals + 1);
        }
        public override string ToString()
        {
            return Name + "=" + Setting;
        }
        public string Name;
        public string Setting;
    }

    public class FWHeaderInfo
    {
        public int HeaderVersion;
        public float FirmwareVersion;
        public string FirmwareDescrip;
        string[] mCompatibleProducts;
        OptionString[] mOptions;
        /// <summary>
        /// Compares names without regard to case. Examples with entries QTL1177 and QTL1180-AB:
        /// "1177" becomes QTL1177 and matches; QTL1177-XY matches QTL1177 by prefix; QTL1180
        /// matches neither entry; QTL1180-AB matches exactly; QTL1180-?? matches QTL1180-AB by
        /// prefix.
        /// </summary>
        public bool IsCompatible(string DeviceName)
        {
            //protect against being given a QTL##### string. force it to expected short format
            if (DeviceName.IndexOf("QTL") != 0)
                DeviceName = "QTL" + DeviceName;

            bool WildCardMatch = false;
            //see if a specific model has been supplied
            int dash = DeviceName.IndexOf('-');
            string productPrefix;
            if (dash != -1) 
            {
                //aware model has been requested
                productPrefix = DeviceName.Substring(0, dash);
            }
            else
            {
                productPrefix = DeviceName;
            }

            // The wildcard removes the suffix from DeviceName, so the dash test in the loop fails
            // and matching falls through to the prefix branch.
            if (DeviceName.Contains("-??"))
            {
                //wildcard has been supplied, match on prefix alone
                DeviceName = productPrefix;
                WildCardMatch = true;
            }

            foreach (string compat in mCompatibleProducts)
            {
                // When both sides carry a suffix, only an exact match counts, even if the prefixes
                // agree.
                if (compat.Contains("-") && DeviceName.Contains("-"))
                {
                    //have carrier aware product - two items to match
                    if (compat.ToLower() == DeviceName.ToLower())
                        return (true);
                }
                else if (WildCardMatch == false)
                {
                    //to avoid wild card matches, the deviceName will only match full compats
                    if (compat.ToLower() == productPrefix.ToLower())
                        return (true);
                }
                else
                {
                    //have aware device without wildcard, or a wildcard device 
                    //use the prefix as the reference
                    dash = compat.IndexOf('-');
                    string prefix;
                    if (dash != -1)
                    {
                        //aware model to match
                        prefix = compat.Substring(0, dash);
                    }
                    else
                    {
                        prefix = compat;
                    }

                    // In wildcard mode any entry with the same prefix matches, whether or not it
                    // has its own suffix.
                    if (prefix.ToLower() == productPrefix.ToLower())
                        return (true);
                }
            }

            return (false);
        }
        /// <summary>
        /// Returns the setting of the first option whose name matches without regard to case. Null
        /// slots are skipped, and the result is null when there are no options or no match.
        /// </summary>
        public string GetOption(string OptionName)
        {
            string Setting = null;
            if (mOptions != null)
            {
                foreach (OptionString op in mOptions)
                {
                    if ((op != null) && (op.Name.ToLower() == OptionName.ToLower()))
                    {
                        Setting = op.Setting;
                        break;
                    }
                }
            }
            else
            {
                Setting =  null;
            }
            return Setting;
        }
        
        public string[] CompatibleProducts
        {
            get { return mCompatibleProducts; }
            set
            {
                // Null becomes a one-element array holding an empty string, so the loops in
                // IsCompatible and GetHeaderStrings still have an array, and the products line is
                // written empty.
                if (value == null)
                    mCompatibleProducts = new string[] {""};
                else
                    mCompatibleProducts = value;
            }

        }
        /// <summary>
        /// Write-only. Takes raw "name=value" strings and keeps one slot per input; OptionsList
        /// exposes the parsed form.
        /// </summary>
        public string[] Options
        {
            set
            {
                int equals = -1;
                int i = 0;
                if (value != null)
                {
                    mOptions = new OptionString[value.Length];
                    foreach (string opt in value)
                    {
                        equals = opt.LastIndexOf("=");
                        // Entries whose '=' is at index 0, or absent, leave a null slot;
                        // GetOption and GetHeaderStrings skip nulls.
                        if (equals > 0)
                        {
                            // Everything after the last '=' is the setting, so "a=" gives an empty
                            // Setting.
                            mOptions[i] = new OptionString(opt.Substring(0, equals), opt.Substring(equals + 1, opt.Length - equals - 1));
                        }
                        ++i;
                    }
                }
                else
                {
                    mOptions = null;
                }
            }


        }
        public OptionString[] OptionsList
        {
            get { return mOptions; }
            set { mOptions = value;}
        }
        /// <summary>
        /// Rebuilds the three header lines in the order GetQfwDetails reads them; any exception
        /// gives null.
        /// </summary>
        public string[] GetHeaderStrings()
        {
            string[] Results;
            try
            {
                Results = new string[3];
                // Always writes format 1, whatever HeaderVersion holds; the float is written in
                // "en", as ParseRenmezaFWHeader reads it.
                Results[0] = 1 + "," + FirmwareVersion.ToString(System.Globalization.CultureInfo.GetCultureInfo("en")) + "," + FirmwareDescrip;
                Results[1] = "";
                foreach (string comp in mCompatibleProducts ?? new string[0])
                {
                    Results[1] += comp + ",";
                }
                // Trim(',') removes the trailing separator: {"QTL1177","QTL1180"} builds
                // "QTL1177,QTL1180," and ends as "QTL1177,QTL1180". It also strips leading commas
                // left by empty entries.
                Results[1] = Results[1].Trim(',');
                Results[2] = "";
                foreach (OptionString opt in mOptions ?? new OptionString[0])
                {
                    // Skips null slots left by the Options setter.
                    if (opt != null) Results[2] += opt.ToString() + ",";
                }
                Results[2] = Results[2].Trim(',');

            }
            catch
            {
                Results = null;
            }
            return Results;
        }
        /// <summary>
        /// Parses the standard Renmeza firmware QFW file header into an easy to use form
        /// </summary>
        /// <param name="Header1">The firmware file revision and description</param>
        /// <param name="Header2">The products this firmware is compatible with</param>
        /// <param name="Header3">Any options or extra information in key=value format</param>
        /// <returns></returns>
        public static FWHeaderInfo ParseRenmezaFWHeader(string Header1, string Header2, string Header3)
        {
            FWHeaderInfo Info = new FWHeaderInfo();
            string[] header1split = Header1.Split(',');
            string[] compatibleproductslist = Header2.Split(',');
            string[] optionslist = Header3.Split(',');
            for (int i = 0; i < compatibleproductslist.Length; ++i)
            {
                // Products and options are trimmed, so "QTL1177, QTL1180" yields "QTL1180" without
                // the space. The fields of the first line are not trimmed.
                compatibleproductslist[i] = compatibleproductslist[i].Trim();
            }
            for (int i = 0; i < optionslist.Length; ++i)
            {
                optionslist[i] = optionslist[i].Trim();
            }
            // A non-numeric first field throws here and this method does not catch it, so
            // GetQfwDetails wraps the call. Formats other than 1 and 2 give null.
            int HeaderFormat = Convert.ToInt32(header1split[0], System.Globalization.CultureInfo.GetCultureInfo("en"));
            if ((HeaderFormat != 1) && (HeaderFormat != 2))
            {
                Info = null;
            }
            else if ((header1split.Length == 3) &&
                (compatibleproductslist.Length != 0))
            {
                // Reached only when the first line has exactly three fields, so a description
                // containing a comma rejects the header. Example: "1,1.00,Card" gives
                // HeaderVersion 1, FirmwareVersion 1.0 and FirmwareDescrip "Card".
                Info.HeaderVersion = HeaderFormat;
                Info.FirmwareVersion = Convert.ToSingle(header1split[1], System.Globalization.CultureInfo.GetCultureInfo("en"));
                Info.FirmwareDescrip = header1split[2];
                Info.CompatibleProducts = compatibleproductslist;
                Info.Options = optionslist;
            }
            else
            {
                Info = null;
            }

            return Info;
        }
        /// <summary>
        /// Reads the three header lines from the start of the file. Any failure, including a file
        /// with fewer than three lines or a bad format number, gives null.
        /// </summary>
        public static FWHeaderInfo GetQfwDetails(string Path)
        {
            StreamReader sToRead = null;
            FWHeaderInfo info = null;

            try
            {
                sToRead = new StreamReader(Path);
                string line = sToRead.ReadLine();
                string products = sToRead.ReadLine();
                string options = sToRead.ReadLine();

                info = ParseRenmezaFWHeader(line, products, options);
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
    }

    /// <summary>
    /// Converts the output of a software build, intel hex file, and converts into a qfw format file, with 
    /// required headers and crypted source line data as applicable
    /// </summary>
    public class FwQfwFile
    {
        public static readonly int mStartCryptLine = 0x11;
        /// <summary>
        /// Characters 0 to 8 of each line stay plain and the rest is inverted. In an Intel HEX
        /// record those nine characters are the colon, byte count, address and record type.
        /// </summary>
        public static readonly int mCryptLineSplitPoint = 9;

        //Create a QFW format firmware file from an intel hex file. Header paramters required to label
        //the firmware products and options as required, crypt code true or false determines inclusion of a crypted program
        //section
        public static bool CreateFile(string HexPath, FWHeaderInfo Header, string QfwCreatePath)
        {
            bool Result = false;
            StreamReader hexFile = null;
            StreamWriter qfwFile = null;
            int lineCounter = 0;
            int crypStart = mStartCryptLine;
            int CrypPoint = mCryptLineSplitPoint;
            try
            {
                hexFile = new StreamReader(HexPath);
                qfwFile = new StreamWriter(QfwCreatePath);
                string[] FileStrings = Header.GetHeaderStrings();
                string Crypted = Header.GetOption("CryptCode");
                // Only a missing option or the exact lowercase "false" gives plain output; any
                // other setting, including "False", turns inversion on.
                if ((Crypted == null) || (Crypted == "false"))
                {
                    //plain text output
                    foreach (string s in FileStrings)
                    {
                        qfwFile.WriteLine(s);
                    }
                    while (!hexFile.EndOfStream)
                    {
                        string line = hexFile.ReadLine();
                        qfwFile.WriteLine(line);
                    }
                }
                else
                {
                    //crypted program section output
                    foreach (string s in FileStrings)
                    {
                        qfwFile.WriteLine(s);
                    }
                    while (!hexFile.EndOfStream)
                    {
                        string line = hexFile.ReadLine();
                        // Counts hex lines only; the header lines written above are not included.
                        ++lineCounter;
                        // Lines of 9 characters or fewer, such as blank lines, are copied
                        // unchanged but still advance lineCounter.
                        if (line.Length > CrypPoint)
                        {
                            string front = line.Substring(0, CrypPoint);
                            string back = line.Substring(CrypPoint);
                            if (lineCounter >= crypStart)
                            {
                                back = ByteFlipCryptString(back);
                            }
                            qfwFile.WriteLine(front + back);
                        }
                        else
                        {
                            qfwFile.WriteLine(line);
                        }
                    }

                }
                // Any failure, including a non-hex character in a line being inverted, gives
                // false; the finally block closes both files in either case.
                Result = true;
            }
            catch
            {
                Result = false;
            }
            finally
            {
                if (qfwFile != null) qfwFile.Close();
                if (hexFile != null) hexFile.Close();
            }

            return Result;
        }

        /// <summary>
        /// Inverts the 4 bits of each hex digit and writes it back as uppercase hex: "A5" gives
        /// "5A", and "3c" gives "C3". Applying it twice restores the digits, in uppercase. A
        /// non-hex character throws FormatException.
        /// </summary>
        public static string ByteFlipCryptString(string Line)
        {
            string Crypted = "";
            for (int i = 0; i < Line.Length; ++i)
            {
                char ascii = Line[i];
                byte b = (byte)Convert.ToInt32(ascii.ToString(), 16);
                // ~ works on an int, so ~3 is 0xFFFFFFFC; the mask leaves 0xC, which fits back
                // into one hex digit.
                b = (byte)((~b) & 0x0f);
                Crypted += string.Format("{0:X}", b);
            }
            return Crypted;
        }
    }
}//namespace
