/*
 * Declares every switch the utility accepts as an attributed property that the CommandLine parser
 * fills in from the arguments. The IsHwSetting flag splits them into system commands such as
 * identify, restore and screen capture, and instrument settings and queries such as moving,
 * position, torque and step size. Switches that carry a value use nullable types, so a switch that
 * was not given stays null and can be told apart from one that was. GetUsage builds the help
 * screen from these same attributes.
 */
using System.Linq;
using System.Text;

using CommandLine;
using CommandLine.Text;

using MDT4000DotNetInterface;

namespace MDT4000CommandLineUtility
{
    class AllOptions: CommandLineOptionsBase
    {
        /// <summary>
        /// Kept as a raw string because it may hold either an instrument index or a serial number;
        /// it is null when the switch is absent.
        /// </summary>
        [Option("#", "instrument", Required = false, HelpText = "Specific instrument # or serial number")]
        public string SpecificInstrumentNumberString { get; set; }

        // Options for all device types
        // ------------------------------------ non hardware settings that return info from the system
        [Option("i", "identify", IsHwSetting = false, Required = false, HelpText = "Identifies connected instruments")]
        public bool IdentifyConnectedInstruments { get; set; }

        /// <summary>
        /// IsHwSetting is false here and on the next two switches, marking them as system commands
        /// rather than instrument settings.
        /// </summary>
        [Option("r", "restore", IsHwSetting = false, Required = false, HelpText = "Restore factory default settings")]
        public bool RestoreFactoryDefaults { get; set; }

        [Option("sd", "save-defaults", IsHwSetting = false, Required = false, HelpText = "Save current settings as power on defaults")]
        public bool SaveCurrentSettingsAsPowerOnDefaults { get; set; }

        /// <summary>
        /// A string rather than a flag, because the switch takes the output file name as its value.
        /// </summary>
        [Option("sc", "screen-capture", IsHwSetting = false, Required = false, HelpText = "[filename] to save screen bitmap into")]
        public string CaptureScreenToFile { get; set; }

        // ------------------------------------ hardware settings
        [Option("m", "moving", IsHwSetting = true, Required = false, HelpText = "Returns true if system is moving, false otherwise")]
        public bool IsMoving { get; set; }

        [Option("sm", "stop-motion", IsHwSetting = true, Required = false, HelpText = "Stops the current motion.")]
        public bool StopMotion { get; set; }

        /// <summary>
        /// Nullable like the options below, so the bare query switch needs no value.
        /// </summary>
        [Option("cp", "current-position", IsHwSetting = true, Required = false, HelpText = "Returns the current platter position in degrees.")]
        public double? CurrentPosition { get; set; }

        [Option("sz", "set-zero", IsHwSetting = true, Required = false, HelpText = "Set the current position as the origin.")]
        public bool SetZeroPosition { get; set; }

        /// <summary>
        /// The 10 to 100 range appears only in the help text and is not checked in this class.
        /// </summary>
        [Option("tp", "torque-percent", IsHwSetting = true, Required = false, HelpText = "Get/Set the max torque level as a percentage. [10 - 100] %.")]
        public int? TorquePercent { get; set; }

        [Option("ss", "step-size", IsHwSetting = true, Required = false, HelpText = "Get/Set the step size. [0.1 - 360.0] degrees.")]
        public float? StepSize { get; set; }

        /// <summary>
        /// Unlike its neighbours this property is not nullable, so an omitted switch leaves the
        /// enum's default value rather than null.
        /// </summary>
        [Option("st", "step", IsHwSetting = false, Required = false, HelpText = "Starts a new <CW, CCW> step.")]
        public RotationDirection Step { get; set; }

        /// <summary>
        /// The three goto switches share the 0 to 360 degree range from their help text and differ
        /// only in the direction of travel.
        /// </summary>
        [Option("gp", "goto-positive", IsHwSetting = false, Required = false, HelpText = "Goto the target position [0.0 - 360.0] in CCW direction.")]
        public float? GotoPositive { get; set; }

        [Option("gn", "goto-negative", IsHwSetting = false, Required = false, HelpText = "Goto the target position [0.0 - 360.0] in CW direction.")]
        public float? GotoNegative { get; set; }

        [Option("gs", "goto-shortest", IsHwSetting = false, Required = false, HelpText = "Goto the target position [0.0 - 360.0] using the shortest path.")]
        public float? GotoShortest { get; set; }

        [Option("gh", "goto-home", IsHwSetting = false, Required = false, HelpText = "Unwind to the zero reference position.")]
        public bool GotoHome { get; set; }

        /// <summary>
        /// HelpOption marks this method as the one the parser calls to produce the usage text.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            StringBuilder sb = new StringBuilder();

            // AutoBuild reads the Option attributes on this object, and the error handler adds any
            // parsing errors to the same text.
            sb.Append(HelpText.AutoBuild(this, current => HelpText.DefaultParsingErrorsHandler(this, current)));

            return sb.ToString();
        }
    }
}
