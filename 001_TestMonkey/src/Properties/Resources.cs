namespace TestMonkey.Properties
{
    /// <summary>
    /// The program's resources, embedded in the assembly.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The application icon (a blank placeholder).
        /// </summary>
        internal static System.Drawing.Icon TestMonkey
        {
            get
            {
                using (System.IO.Stream icon = typeof(Resources).Assembly.GetManifestResourceStream("TestMonkey.Properties.TestMonkey.ico"))
                {
                    return new System.Drawing.Icon(icon);
                }
            }
        }
    }
}
