/*
 * Sets rendering and animation options from the Windows Experience Index (WinSAT) XML files on the
 * local disk. The constructor looks for Formal assessment files, falling back to Recent and then
 * Initial, and parses the last file after sorting. The three scores are read first because
 * Assess3DBook and AssessSoftwareRendering both depend on them; a score of 0, meaning missing or
 * unparsable, is treated as a capable machine. A failure stops the assessment and keeps whatever
 * flags were already set, so the field defaults apply when nothing could be read.
 */
namespace TORVALIX.Diagnostics
{
    #region Using Directives

    #region .NET

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    #endregion

    #endregion

    /// <summary>
    /// Represents the performance profile of a computer.
    /// </summary>
    public class PerformanceProfile
    {
        /// <summary>
        /// Forward slashes are accepted by the Directory APIs on Windows.
        /// </summary>
        private const string WindowsExperienceIndexDirectory = @"C:/Windows/Performance/WinSAT/DataStore";
        private readonly string[] productNamePath = { "SystemConfig", "System", "Machine", "ProductName" };
        private readonly string[] adapterDescriptionPath = { "SystemConfig", "Graphics", "AdapterDescription" };

        /// <summary>
        /// Defaults: EnableAnimation and UseSoftwareRendering false, Enable3DBook and
        /// EnablePageFlip true; EnablePageFlip is not changed anywhere in this class.
        /// </summary>
        public bool EnableAnimation;
        public bool Enable3DBook = true;
        public bool EnablePageFlip = true;
        public bool UseSoftwareRendering;

        private static PerformanceProfile instance;
        /// <summary>
        /// TryParse writes 0 when parsing fails, so an unreadable score becomes 0 and takes the
        /// capable-machine path in every check.
        /// </summary>
        private double CpuScore = 0;
        private double GraphicsScore = 0;
        private double GamingScore = 0;

        /// <summary>
        /// Created on first read without any locking; the constructor is public, so other instances
        /// can also exist.
        /// </summary>
        public static PerformanceProfile Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PerformanceProfile();
                }
                return instance;
            }
        }

        public PerformanceProfile()
        {
            string[] winSATFiles;
            try
            {
                // Only DirectoryNotFoundException is caught here; other I/O errors, such as denied
                // access, propagate out of the constructor.
                winSATFiles = Directory.GetFiles(WindowsExperienceIndexDirectory, "*Formal*");

                if (winSATFiles == null || winSATFiles.Length == 0)
                {
                    winSATFiles = Directory.GetFiles(WindowsExperienceIndexDirectory, "*Recent*");
                }

                if (winSATFiles == null || winSATFiles.Length == 0)
                {
                    winSATFiles = Directory.GetFiles(WindowsExperienceIndexDirectory, "*Initial*");
                }

                if (winSATFiles == null || winSATFiles.Length == 0)
                {
                    // With no assessment files, every flag keeps its default value.
                    return;
                }
            }
            catch (DirectoryNotFoundException)
            {
                HandlePreVistaDevice();
                return;
            }

            // Sorting by name and taking the last entry picks the highest-named file among the
            // matches.
            Array.Sort(winSATFiles);

            try
            {
                HandleVistaAndWindows7(winSATFiles[winSATFiles.Length - 1]);
            }
            catch
            {
                //Failsafe
            }
        }

        private void HandleVistaAndWindows7(string winSatFilePath)
        {
            //Load the XML document
            XDocument doc = XDocument.Load(winSatFilePath);
            XElement root = doc.Root;

            // A missing WinSPR element throws a NullReferenceException, which the constructor
            // swallows, leaving all flags at their defaults.
            XElement winSPR = root.Element("WinSPR");

            //Get base score info
            double.TryParse(winSPR.Element("CpuScore").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out CpuScore);
            double.TryParse(winSPR.Element("GraphicsScore").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out GraphicsScore);
            double.TryParse(winSPR.Element("GamingScore").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out GamingScore);

            // Must run after the scores are parsed, since Assess3DBook reads GamingScore.
            Enable3DBook = Assess3DBook(root);

            //Set animations
            EnableAnimation = (GraphicsScore == 0 || GraphicsScore > 3) && (CpuScore == 0 || CpuScore > 3);

            //Kept for historical reasons - Just in case we ever need it
            string adapter = root.NonNullValue(adapterDescriptionPath);
            UseSoftwareRendering = AssessSoftwareRendering(root);
        }

        private bool Assess3DBook(XElement winSAT)
        {
            try
            {
                double ModerateGamingScore = 3.0;
                double HighGamingScore = 4.3;

                // Above 4.3 or 0 enables the 3D book outright; below 3.0 disables it; scores from
                // 3.0 to 4.3 depend on the largest monitor's pixel count.
                if (GamingScore == 0 || GamingScore > HighGamingScore)
                {
                    return true;
                }

                if (GamingScore < ModerateGamingScore)
                {
                    return false;
                }

                IEnumerable<XElement> monitors = winSAT.Element("SystemConfig").Element("Monitors").Descendants("Monitor");
                // Max throws when no Monitor elements exist and double.Parse uses the current
                // culture; either exception goes to the catch below, which returns true.
                double maxMonitorPixelCount = monitors.Max(node => double.Parse(node.Element("TotalMonitorPixels").Value));

                //99% safety buffer
                double monitorMegabytes = 0.99 * maxMonitorPixelCount / 1024 / 1024;

                // The tiers are cumulative: for example, 1,000,000 pixels gives 0.99 × 1,000,000 /
                // 1,048,576 ≈ 0.944, so a GamingScore of 3.3 fails the first limit of 0.586 but
                // passes the second limit of 0.977 and returns true.
                if (GamingScore >= ModerateGamingScore)
                {
                    if (monitorMegabytes < 0.5859375)
                    {
                        return true;
                    }
                }

                if (GamingScore >= 3.2)
                {
                    if (monitorMegabytes < 0.9765625)
                    {
                        return true;
                    }
                }

                if (GamingScore >= 3.4)
                {
                    if (monitorMegabytes < 1.00048828125)
                    {
                        return true;
                    }
                }

                if (GamingScore >= 3.6)
                {
                    if (monitorMegabytes < 1.2359619140625)
                    {
                        return true;
                    }
                }

                if (GamingScore >= 3.9)
                {
                    if (monitorMegabytes < 1.682281494140625)
                    {
                        return true;
                    }
                }

                // Reached when the monitor is too large for every tier the score qualifies for.
                return false;
            }
            catch
            {
                // failsafe
            }

            return true;
        }

        private bool AssessSoftwareRendering(XElement winSAT)
        {
            // This lookup is outside the try, so missing SystemConfig, Graphics or
            // AdapterDescription elements throw up to the constructor's catch-all.
            string adapter = winSAT.Element("SystemConfig").Element("Graphics").Element("AdapterDescription").Value;
            if (adapter.Contains("Graphics Media Accelerator 500"))
            {
                return true;
            }

            try
            {
                // GamingScore is compared with cpuThreshold, and a GraphicsScore above 4.3 also
                // skips software rendering.
                double cpuThreshold = 4.3;
                double graphicsScoreThreshold = 4.3;
                double graphicsRatioThreshold = 0.7;

                //Default values for systems that do not provide a score, in which case
                //assume it's capable.
                if (GamingScore == 0 || GamingScore > cpuThreshold || GraphicsScore > graphicsScoreThreshold)
                {
                    return false;
                }

                IEnumerable<XElement> monitors = winSAT.Element("SystemConfig").Element("Monitors").Descendants("Monitor");
                double maxMonitorPixelCount = monitors.Max(node => double.Parse(node.Element("TotalMonitorPixels").Value));

                //99% safety buffer
                double monitorMegabytes = 0.99 * maxMonitorPixelCount / 1024 / 1024;

                // For example, GraphicsScore 2.8 and CpuScore 4.2 give a ratio of about 0.667,
                // which is at or below 0.7; with a 0.944 monitor value this returns true.
                double graphicsRatio = GraphicsScore / CpuScore;
                if (graphicsRatio <= graphicsRatioThreshold && monitorMegabytes <= 1.00048828125)
                {
                    return true;
                }
            }
            catch
            {
                //Failsafe
                return false;
            }

            return false;
        }

        private void HandlePreVistaDevice()
        {
        }
    }
}
