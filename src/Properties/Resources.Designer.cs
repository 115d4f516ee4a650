using System.Resources;

namespace DatScan.Properties
{
    /// <summary>
    /// Gives access to the strings in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("DatScan.Properties.Resources", typeof(Resources).Assembly);

        internal static string Error => resourceManager.GetString("Error");

        internal static string FileWritten => resourceManager.GetString("FileWritten");

        internal static string DatProblemsCreated => resourceManager.GetString("DatProblemsCreated");

        internal static string ConfigCouldNotBeRead => resourceManager.GetString("ConfigCouldNotBeRead");

        internal static string ConfigNotAccessible => resourceManager.GetString("ConfigNotAccessible");

        internal static string ReflectsCurrentScanOnly => resourceManager.GetString("ReflectsCurrentScanOnly");
    }
}
