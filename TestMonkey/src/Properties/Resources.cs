using System.Drawing;

namespace TestMonkey.Properties
{
    /// <summary>
    /// The program's resources.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The application icon: a blank 16x16 placeholder, as the program has no artwork.
        /// </summary>
        internal static Icon TestMonkey
        {
            get
            {
                using (Bitmap blank = new Bitmap(16, 16))
                {
                    return Icon.FromHandle(blank.GetHicon());
                }
            }
        }
    }
}
