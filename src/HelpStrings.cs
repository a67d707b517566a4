/*
 * Holds constant help texts for the utility's command-line options. The command handlers in
 * MDT4000.cs make their own checks against these texts. The goto texts match ProcessGotoPositive
 * and ProcessGotoNegative, which send CCW and CW respectively and accept targets from 0 to 360.
 * The torque-percent and step-size handlers make no range check of their own and report whatever
 * result the instrument call returns.
 */
using System.Linq;
using System.Collections.Generic;

namespace MDT4000CommandLineUtility
{
    class HelpStrings
    {
        public const string SaveFileHelpString   = "Save settings into [filename]";
        public const string LoadFileHelpString   = "Load settings from [filename]";
        public const string IdentifyHelpString   = "Identifies connected instruments";
        public const string ListHelpString       = "List current instrument settings";
        public const string RestoreHelpString    = "Restore factory default settings";
        public const string SaveDefaultsHelpString    = "Save current settings as power on defaults";
        public const string ScreenCaptureHelpString   = "[filename] to save screen bitmap into";

        public const string IsMovingHelpString = "Returns true if system is moving, false otherwise";
        public const string StopMotionHelpString = "Stops the current motion.";
        public const string GetPositionHelpString = "Returns the current platter position in degrees.";
        public const string SetZeroPositionHelpString = "Set the current position as the origin.";

        public const string TorqueNmHelpString = "Get/Set the max torque level. [3 - 20] Nm.";
        public const string TorquePercentHelpString = "Get/Set the max torque level as a percentage. [10 - 100] %.";
        public const string Step = "Starts a new <CW, CCW> step.";
        public const string StepSize = "Get/Set the step size. [0.1 - 360.0] degrees.";

        public const string GotoPositiveHelpString = "Goto the target position [0.0 - 360.0] in CCW direction.";
        public const string GotoNegativeHelpString = "Goto the target position [0.0 - 360.0] in CW direction.";
        /// <summary>
        /// The shortest-path handler checks only the magnitude of the target, so it also accepts
        /// values from -360 to 0.
        /// </summary>
        public const string GotoShortestHelpString = "Goto the target position [0.0 - 360.0] using the shortest path.";

        public const string GotoHomeHelpString = "Unwind to the zero reference position.";


    }
}
