using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Diagnostics;

namespace LansaTra.Helpers
{
    internal static class Helper
    {
        /// <summary>
        /// Tests write access by creating a randomly named one-byte file that is deleted on close;
        /// any exception, including a missing directory, returns false.
        /// </summary>
        public static bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                using (System.IO.FileStream fs = System.IO.File.Create(
                    System.IO.Path.Combine(
                        dirPath,
                        System.IO.Path.GetRandomFileName()
                        ),
                    1,
                    System.IO.FileOptions.DeleteOnClose)
                    )
                { }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Return a string displaying the hours, minutes, seconds and milliseconds for the stopwatch object
        /// </summary>
        public static string ElapsedTime(Stopwatch stopWatch)
        {
            // Only the Hours component is used, so whole days drop out: an elapsed time of 1 day 2
            // h 3 min 4.005 s prints "02:03:04.005".
            return String.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                stopWatch.Elapsed.Hours, stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds,
                stopWatch.Elapsed.Milliseconds);
        }

        public static string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public static string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                // If there is at least one Product attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    System.Reflection.AssemblyProductAttribute productAttribute = (System.Reflection.AssemblyProductAttribute)attributes[0];
                    // Return its product name
                    return productAttribute.Product;
                }
                // If there was no Product attribute, return an empty string
                return "";
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                // This is the assembly version, not the file version, so BuildDate depends on its
                // build and revision parts.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                // If there is at least one Copyright attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)attributes[0];
                    // Return its copyright text
                    return copyrightAttribute.Copyright;
                }
                // If there was no Copyright attribute, return an empty string
                return "";
            }
        }

        public static string BuildNumber
        {
            get
            {
                Version ver = new Version(AssemblyVersion);
                // The year/month/day format is a custom pattern, so the "/" separators follow the
                // current culture's date separator.
                return String.Format("Build {0} created on {1:yyyy/MM/dd}", ver.Build, BuildDate);
            }
        }

        public static DateTime BuildDate
        {
            get
            {
                // Build counts days since 2000-01-01, and Revision counts two-second steps since
                // midnight. For example, 1.0.6000.21600 gives 2016-06-05 12:00:00.
                Version ver = new Version(AssemblyVersion);
                // An assembly version without build and revision parts gives -1 for both, which
                // yields a date before 2000.
                return new DateTime(2000, 1, 1).Add(new TimeSpan(ver.Build, 0, 0, ver.Revision * 2));
            }
        }
    }
}
