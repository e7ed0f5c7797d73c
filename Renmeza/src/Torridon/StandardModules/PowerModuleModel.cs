using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// The model of one power module type: capabilities, ports, option lists, memory and
    /// temperature thresholds. Each model is a key=value text file in StandardModules/Models,
    /// named after the part number the module identifies with and embedded in the library.
    /// Port keys are "Port&lt;n&gt;.&lt;key&gt;"; "Port&lt;n&gt;.&lt;output mode&gt;.&lt;key&gt;" overrides one in that output mode.
    /// </summary>
    internal class PowerModuleModel
    {
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        /// <summary>
        /// The model for PartNumber, or null when the library has none.
        /// </summary>
        public static PowerModuleModel Load(string PartNumber)
        {
            var stream = typeof(PowerModuleModel).Assembly.GetManifestResourceStream("PowerModel." + PartNumber + ".txt");
            if (stream == null) return null;
            var model = new PowerModuleModel();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equals = line.IndexOf('=');
                    if (!line.StartsWith("#") && equals > 0)
                    {
                        model.mValues[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            return model;
        }

        public string Text(string Key)
        {
            string value;
            return mValues.TryGetValue(Key, out value) ? value : null;
        }

        public bool Flag(string Key)
        {
            return Text(Key) == "true";
        }

        public int Number(string Key)
        {
            return int.Parse(Text(Key));
        }

        /// <summary>
        /// A comma-separated list, or null when the model has none.
        /// </summary>
        public List<string> List(string Key)
        {
            string value = Text(Key);
            return value == null ? null : value.Split(',').Select(s => s.Trim()).ToList();
        }

        /// <summary>
        /// The port key in OutputMode, else the port key.
        /// </summary>
        public string PortText(int Port, string OutputMode, string Key)
        {
            return Text("Port" + Port + "." + OutputMode + "." + Key) ?? Text("Port" + Port + "." + Key);
        }

        /// <summary>
        /// A "min,max" port key.
        /// </summary>
        public ValueLimits PortLimits(int Port, string OutputMode, string Key)
        {
            string[] range = PortText(Port, OutputMode, Key).Split(',');
            return new ValueLimits(long.Parse(range[0]), long.Parse(range[1]));
        }
    }
}
