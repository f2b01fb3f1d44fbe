using System;
using System.IO;

namespace Telvivel
{
    /// <summary>
    /// The program's name, version and the publisher's folder of its data.
    /// </summary>
    public static class Globals
    {
        public const string ProductName = "RTmedes";

        public const string Version = "1.4";

        /// <summary>
        /// The current user's folder of the publisher's data, the database included.
        /// </summary>
        public static string PublisherFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Weltelor Software") + Path.DirectorySeparatorChar; }
        }
    }
}
