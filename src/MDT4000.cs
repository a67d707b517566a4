/*
 * Command-line front end that finds connected MDT-4000 instruments on serial ports, runs the
 * actions chosen by the parsed options against them, and prints the results to the console. Main
 * hooks assembly resolution and sets the culture, then does all the work in the constructor. The
 * constructor scans for instruments and builds a list of control objects plus a map from
 * connection number to the same objects. It then parses the arguments, dispatches through
 * ProcessCommandLineOptions, and closes every open port. Each Process* handler calls one method on
 * SelectedInstrument and reports the result through the Print* helpers. Instrument numbers serve
 * both as list indexes and as map keys.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using MDT4000DotNetInterface;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PtdCommonDotNet;

namespace MDT4000CommandLineUtility
{
    public class MDT4000
    {
        #region main
        static void Main(string[] args)
        {
            // Answers a failed assembly lookup from resources embedded in this executable rather
            // than from disk. It must be registered before the constructor first touches types
            // from the instrument libraries, which is why it comes first in Main.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, eventArgs) =>
            {
                String resourceName = "MDT4000CommandLineUtility.Resources." + new AssemblyName(eventArgs.Name).Name + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    Byte[] assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            // Set before any output, so values formatted with F1 always use a period as the
            // decimal separator (12.5, never 12,5), whatever the machine's regional settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // All work runs inside the constructor.
                new MDT4000(args);
            }
            catch (Exception)
            {
                // Reached by any exception that escapes the constructor; the exception's own
                // message is not printed, only this generic line, and the process ends with exit
                // code -1.
                Console.WriteLine("ERROR: mdt4000util exited unexpectedly.");

                int exitCode = -1;
                Environment.Exit(exitCode);
            }
        }
        #endregion main

        #region instance_attributes

        /// <summary>
        /// Looked up by the not-supported and out-of-range messages to turn a setting into option
        /// text; assigned once in the constructor from buildSettingToLongNameMap.
        /// </summary>
        private Dictionary<MDT4000Setting, String> _settingToLongNameMap;
        /// <summary>
        /// Maps a connection number to its MDT4000Control. It holds the same objects as
        /// _MDT4000InstrumentList, added in the same scan loop, and is the route to control-only
        /// calls such as RestoreFactoryDefaults, QueryInstrument and SaveScreenCaptureToFile.
        /// </summary>
        private Dictionary<int, Object> _instrumentNumberToControlInterfaceMap;

        private MDT4000InstrumentCommandCollection _MDT4000InstrumentCmdCollection;
        /// <summary>
        /// Read once from the command collection; its order decides the order of lines in a full
        /// listing or a saved settings file.
        /// </summary>
        private List<MDT4000InstrumentCommandInfo> _MDT4000InstrumentCommandList;

        /// <summary>
        /// Connection numbers chosen with the specific-instrument option. ProcessCommandLineOptions
        /// adds at most one per run, and SelectedInstrument and the restore and save-defaults paths
        /// read only entry 0.
        /// </summary>
        private List<int> _userSpecifiedInstrumentNumberList;
        private List<PtdInstrumentInfo> _connectedInstrumentList;
        /// <summary>
        /// Control objects for MDT-4000 entries only, in scan order; every per-instrument loop
        /// walks this list, and index 0 is the default target when nothing is selected.
        /// </summary>
        private List<IMDT4000DotNetInterface> _MDT4000InstrumentList = new List<IMDT4000DotNetInterface>();

        /// <summary>
        /// Set on first use by PrintCLIVersionInfo, so the banner appears at most once per run.
        /// </summary>
        private Boolean _cliVersionInfoDisplayed;
        private String CLIVersionString;

        private String MODEL_NUMBER_STRING = "MDT-4000";

        #endregion instance_attributes

        #region constructor
        public MDT4000(String[] args)
        {
            // When the informational version attribute is missing, CLIVersionString stays null and
            // the banner line reads just "Version ".
            AssemblyInformationalVersionAttribute versionAttribute = (AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault();
            if (versionAttribute != null)
            {
                CLIVersionString = versionAttribute.InformationalVersion;
            }

            #region Setup instrument command declarations

            _MDT4000InstrumentCmdCollection = new MDT4000InstrumentCommandCollection();
            _MDT4000InstrumentCommandList = _MDT4000InstrumentCmdCollection.GetMDT4000InstrumentCommandList();

            _userSpecifiedInstrumentNumberList = new List<int>();

            #endregion Setup instrument command declarations
            
            #region Command line processing

            AllOptions options = new AllOptions();

            CommandLine.CommandLineParserSettings commandLineParserSettings = new CommandLine.CommandLineParserSettings(Console.Out);
            CommandLine.CommandLineParser parser = new CommandLine.CommandLineParser(commandLineParserSettings);

            _settingToLongNameMap = buildSettingToLongNameMap(options);

            try
            {
                #region instantiate MDT4000 List

                PtdInstrumentDetector instrumentDetector = new PtdInstrumentDetector();
                // The scan runs before argument parsing, so even a run whose arguments fail to
                // parse probes the serial ports first.
                _connectedInstrumentList = instrumentDetector.ScanForPtdInstruments(InstrumentType.MDT_4000);

                _instrumentNumberToControlInterfaceMap = new Dictionary<int, Object>();

                foreach (PtdInstrumentInfo instrumentInfo in this._connectedInstrumentList)
                {
                    // The model type is checked again on each scan result; an entry of another
                    // type gets no control object, so its port is closed here.
                    if (instrumentInfo.ModelTypeEnum == InstrumentType.MDT_4000)
                    {
                        MDT4000Control MDT4000InstInterface = new MDT4000Control(
                            instrumentInfo.InstrumentSerialPort,
                            instrumentInfo.InstrumentConnectionNumber);
                        _MDT4000InstrumentList.Add(MDT4000InstInterface);
                        // Dictionary.Add throws on a duplicate connection number; that exception
                        // reaches the catch below and ends the run with exit code -1.
                        _instrumentNumberToControlInterfaceMap.Add(instrumentInfo.InstrumentConnectionNumber, MDT4000InstInterface);
                    }
                    else
                    {
                        instrumentInfo.InstrumentSerialPort.Close(); // whoever owns serial port stuff after this must reopen it 
                    }
                }

                #endregion instantiate MDT4000 List
            }
            catch (Exception)
            {
                // Any failure while scanning or building control objects ends the process here,
                // with exit code -1, before the arguments are parsed.
                Console.WriteLine("ERROR: Unable to communicate with instrument.");
                Console.WriteLine("       Instrument may need to be rebooted.");

                int exitCode = -1;
                Environment.Exit(exitCode);
            }
            // A parse failure exits with code 1, distinct from the -1 used for communication and
            // command errors; Environment.Exit ends the process, so nothing after it runs.
            if (!parser.ParseArguments(args, options))
            {
                int exitCode = 1;
                Environment.Exit(exitCode);
                return;
            }

            // Arguments are acted on only when at least one MDT-4000 was found; otherwise the
            // banner and a not-found line are printed and the exit code stays 0.
            if (this._MDT4000InstrumentList.Count > 0)
            {
                // Arguments given: run the requested actions. No arguments: show the banner, one
                // info block per instrument, and the help hint instead.
                if (args.Length != 0)
                {
                    if (this._MDT4000InstrumentList.Count >= 1)
                    {
                        try
                        {
                            ProcessCommandLineOptions(options);
                        }
                        catch (Exception ex)
                        {
                            // After a command throws, the error is printed, the exit code is set
                            // to -1 and every open port is closed.
                            Console.WriteLine("ERROR: " + ex.Message);
                            Environment.ExitCode = -1;
                            foreach ( IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList )
                            {
                                SerialPort serialPort = instrumentInfo.GetInstrumentSerialPort();

                                if (serialPort != null)
                                {
                                    if (serialPort.IsOpen)
                                    {
                                        serialPort.Close(); // whoever owns serial port stuff after this must reopen it 
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    PrintCLIVersionInfo();
                    foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                    {
                        PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                        displayInstrumentInfoOnConsole(ptdInfo);
                    }
                    PrintHelpUsageLine();
                }
            }
            else
            {
                PrintCLIVersionInfo();
                Console.WriteLine("No " + this.MODEL_NUMBER_STRING + " Instruments Found");
                PrintHelpUsageLine();
            }
            // free up the serial port allocation
            foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
            {
                SerialPort serialPort = instrumentInfo.GetInstrumentSerialPort();

                if (serialPort != null)
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close(); // whoever owns serial port stuff after this must reopen it 
                    }
                }
            }
            #endregion Command line processing

        }

        private Dictionary<MDT4000Setting, String> buildSettingToLongNameMap(AllOptions options)
        {
            Dictionary<MDT4000Setting, String> returnDictionary = new Dictionary<MDT4000Setting, String>();

            return returnDictionary;
        }
        #endregion constructor

        #region display_methods
        private void displayInstrumentInfoOnConsole(PtdInstrumentInfo instInfo)
        {
            instInfo.DisplayInfoOnConsole();
        }
        #endregion Display Methods

        #region option_methods
        /// <summary>
        /// Runs every option that was set, in a fixed order: resolve the selected instrument,
        /// identify, restore defaults, save defaults, screen capture, then the motion queries and
        /// commands. Several options in one call all run in that order, so a stop given together
        /// with a goto is sent before the goto.
        /// </summary>
        private void ProcessCommandLineOptions(AllOptions options)
        {
            #region display
            // Short names the options object reports as queries; the query blocks below test this
            // list with Contains for "cp", "sz", "tp" and "ss".
            List<String> queryStrings = options.GetShortNameQueryList();
            if (!string.IsNullOrEmpty(options.SpecificInstrumentNumberString))
            {
                // Accepts either the connection number as text or the serial number; returns -1
                // when neither matches a connected instrument.
                int instNumber = GetInstrumentNumberFromString(options.SpecificInstrumentNumberString);

                Boolean instFound = false;

                if (!instFound)
                {
                    // Confirms the number belongs to a listed instrument before recording it; an
                    // unknown selection prints an error and returns before any other option runs.
                    foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                    {
                        PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                        if (instNumber == ptdInfo.InstrumentConnectionNumber)
                        {
                            instFound = true;
                            break;
                        }
                    }
                }

                if (instFound)
                {
                    _userSpecifiedInstrumentNumberList.Add(instNumber);
                }
                else
                {
                    Console.WriteLine("ERROR: Specified instrument # " + options.SpecificInstrumentNumberString + " is not connected.");
                    return;
                }
            }

            if (options.IdentifyConnectedInstruments)
            {
                // Identify prints every connected instrument, even when one was selected.
                foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                {
                    PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                    displayInstrumentInfoOnConsole(ptdInfo);
                }
            }

            if (options.RestoreFactoryDefaults == true)
            {
                // With a selection, only that instrument is reset; its connection number is used
                // as the list index for the type check and as the map key for the control object.
                // Without a selection, each MDT-4000 in the list is reset, each looked up by its
                // own connection number.
                if (this._userSpecifiedInstrumentNumberList.Count >= 1)
                {
                    int instNumber = this._userSpecifiedInstrumentNumberList[0];

                    if (this._MDT4000InstrumentList[instNumber].getInstrumentInfo().ModelTypeEnum == InstrumentType.MDT_4000)
                    {
                        MDT4000Control MDT4000Control = (MDT4000Control)_instrumentNumberToControlInterfaceMap[instNumber];
                        MDT4000Control.RestoreFactoryDefaults();
                    }
                }
                else
                {
                    foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                    {
                        PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                        int instNumber = ptdInfo.InstrumentConnectionNumber;

                        if (ptdInfo.ModelTypeEnum == InstrumentType.MDT_4000)
                        {
                            MDT4000Control MDT4000Control = (MDT4000Control)_instrumentNumberToControlInterfaceMap[instNumber];
                            MDT4000Control.RestoreFactoryDefaults();
                        }
                    }
                }
            }

            if (options.SaveCurrentSettingsAsPowerOnDefaults == true)
            {
                // Same selection rules as restore: the one selected instrument, else every
                // MDT-4000 in the list.
                if (this._userSpecifiedInstrumentNumberList.Count >= 1)
                {
                    int instNumber = this._userSpecifiedInstrumentNumberList[0];

                    if (this._MDT4000InstrumentList[instNumber].getInstrumentInfo().ModelTypeEnum == InstrumentType.MDT_4000)
                    {
                        MDT4000Control MDT4000Control = (MDT4000Control)_instrumentNumberToControlInterfaceMap[instNumber];
                        MDT4000Control.SaveCurrentSettingsAsPowerOnDefaults();
                    }
                }
                else
                {
                    foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                    {
                        PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                        int instNumber = ptdInfo.InstrumentConnectionNumber;

                        if (ptdInfo.ModelTypeEnum == InstrumentType.MDT_4000)
                        {
                            MDT4000Control MDT4000Control = (MDT4000Control)_instrumentNumberToControlInterfaceMap[instNumber];
                            MDT4000Control.SaveCurrentSettingsAsPowerOnDefaults();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(options.CaptureScreenToFile))
            {
                //capture screen section
                int instNumber = 0;

                // The capture always passes instrument number 0; CaptureScreenToFile itself
                // requires exactly one connected instrument.
                CaptureScreenToFile(options.CaptureScreenToFile, instNumber);
            }
            #endregion display

            #region query methods

            // Everything from here on is sent only to the first selected instrument, or to the
            // first connected one when none was selected.
            if (options.IsMoving == true)
            {
                ProcessIsMovingQuery();
            }

            if (options.StopMotion == true)
            {
                ProcessStopMotionCommand();
            }

            // Position and zeroing are driven by query short names rather than by typed option
            // properties.
            if (queryStrings.Contains("cp"))
            {
                ProcessGetCurrentPositionQuery();
            }

            if (queryStrings.Contains("sz"))
            {
                processSetZeroPosition();
            }

            // A value given for torque percent sets it; the "tp" query reads it back only when no
            // value is given, so one call never does both. Step size below follows the same rule.
            if (options.TorquePercent != null)
            {
                // No local range check is made here; the returned result goes through PrintOk or
                // PrintCommandResultError.
                ProcessSetTorquePercent((int) options.TorquePercent);
            }
            else if (queryStrings.Contains("tp"))
            {
                ProcessGetTorquePercent();
            }

            if (options.StepSize != null)
            {
                ProcessSetStepSize((double) options.StepSize);
            }
            else if (queryStrings.Contains("ss"))
            {
                ProcessGetStepSize();
            }

            // NONE means the step option was not given.
            if(options.Step != RotationDirection.NONE)
            {
                ProcessStepCommand(options.Step);
            }

            // The three goto options are independent; if several are given, each is sent in turn,
            // positive first, then negative, then shortest.
            if (options.GotoPositive != null)
            {
                ProcessGotoPositive((double)options.GotoPositive);
            }

            if (options.GotoNegative != null)
            {
                ProcessGotoNegative((double)options.GotoNegative);
            }

            if (options.GotoShortest != null)
            {
                ProcessGotoShortest((double)options.GotoShortest);
            }

            if (options.GotoHome == true)
            {
                ProcessGotoHome();
            }
            #endregion

        }
        #endregion option_methods

        #region query_methods

        private void ProcessIsMovingQuery()
        {
            Boolean isMoving = SelectedInstrument.IsSystemMoving();
            if (isMoving)
            {
                Console.WriteLine("--moving = true");
            }
            else
            {
                Console.WriteLine("--moving = false");
            }
        }

        private void ProcessStopMotionCommand()
        {
            // Stop is sent only to the selected instrument, not to every connected one.
            SelectedInstrument.StopMotion();
        }

        private void ProcessGetCurrentPositionQuery()
        {
            double currentPosDeg = SelectedInstrument.GetCurrentPosition_absDeg();
            StringBuilder screenOutput = new StringBuilder("--current-position = ");
            // F1 rounds to one decimal place: a position of 123.46 prints as "--current-position =
            // 123.5".
            screenOutput.Append(currentPosDeg.ToString("F1"));
            Console.WriteLine(screenOutput);
        }

        private void processSetZeroPosition()
        {
            CommandResultEnum cr = SelectedInstrument.SetCurrentPositionAsZero();
            if (CommandResultEnum.CommandCompleted == cr)
            {
                PrintOk();
            }
            else
            {
                PrintCommandResultError(cr);
            }
        }

        private void ProcessStepCommand(RotationDirection direction)
        {
            CommandResultEnum cr;
            cr = SelectedInstrument.Step(direction);

            // A completed result means the step was accepted, so this prints "Motion started."
            // rather than OK; the moving query can be used afterwards to read the motion state.
            if (cr == CommandResultEnum.CommandCompleted)
            {
                PrintMotionStarted();
            }
            else
            {
                PrintCommandResultError(cr);
            }
        }

        private void ProcessGotoPositive(double targetAbsPosition)
        {
            // The range check is inclusive at both ends: 0 and 360 are sent, while -0.5 or 360.1
            // print the range error and nothing is sent.
            if ((targetAbsPosition >= 0) && (targetAbsPosition <= 360))
            {
                // Move CCW to reach the given absolute position

                CommandResultEnum cr;
                cr = SelectedInstrument.GotoAbsPosition(targetAbsPosition, RotationDirection.CCW);

                if (cr == CommandResultEnum.CommandCompleted)
                {
                    PrintMotionStarted();
                }
                else
                {
                    PrintCommandResultError(cr);
                }
            }
            else
            {
                Console.WriteLine("ERROR: Invalid target position.  Valid range is [0.0 - 360.0] deg.");
            }
        }

        private void ProcessGotoNegative(double targetAbsPosition)
        {
            if ((targetAbsPosition >= 0) && (targetAbsPosition <= 360))
            {
                // Move CW to reach the given absolute position

                CommandResultEnum cr;
                // Same checks and reporting as ProcessGotoPositive; only the direction sent
                // differs.
                cr = SelectedInstrument.GotoAbsPosition(targetAbsPosition, RotationDirection.CW);

                if (cr == CommandResultEnum.CommandCompleted)
                {
                    PrintMotionStarted();
                }
                else
                {
                    PrintCommandResultError(cr);
                }
            }
            else
            {
                Console.WriteLine("ERROR: Invalid target position.  Valid range is [0.0 - 360.0] deg.");
            }
        }

        private void ProcessGotoShortest(double targetAbsPosition)
        {
            // Only the magnitude is checked, and the signed value is what gets sent: -90 passes
            // (90 ≤ 360) and is sent as -90, while 400 or -400 is rejected.
            double absTargetAbsPosition = Math.Abs(targetAbsPosition);
            if (absTargetAbsPosition <= 360)
            {
                CommandResultEnum cr;
                cr = SelectedInstrument.GotoClosestPosition(targetAbsPosition);

                if (cr == CommandResultEnum.CommandCompleted)
                {
                    PrintMotionStarted();
                }
                else
                {
                    PrintCommandResultError(cr);
                }
            }
            else
            {
                Console.WriteLine("ERROR: Invalid target position.  Valid range is [0.0 - 360.0] deg.");
            }
        }

        private void ProcessGotoHome()
        {
            CommandResultEnum cr;
            // Home gets no argument or local check; reporting matches the other motion commands.
            cr = SelectedInstrument.GotoHome();

            if (cr == CommandResultEnum.CommandCompleted)
            {
                PrintMotionStarted();
            }
            else
            {
                PrintCommandResultError(cr);
            }
        }

        #endregion query_methods

        #region set_methods

        private void ProcessSetStepSize(double stepSize)
        {
            // The [0.1 - 360.0] range from the help text is not checked here; the returned result
            // alone decides between OK and an error line.
            CommandResultEnum cr = SelectedInstrument.SetStepSize(stepSize);

            if (cr == CommandResultEnum.CommandCompleted)
            {
                PrintOk();
            }
            else
            {
                PrintCommandResultError(cr);
            }
        }

        private void ProcessGetStepSize()
        {
            double stepSize = SelectedInstrument.GetStepSize();
            StringBuilder screenOutput = new StringBuilder("--step-size = ");
            // Step size uses the same F1 formatting as position, so a step of 0.26 prints as 0.3.
            screenOutput.Append(stepSize.ToString("F1"));
            Console.WriteLine(screenOutput);
        }

        private void ProcessSetTorquePercent(int torque)
        {
            CommandResultEnum cr = SelectedInstrument.SetMaxTorque_percent(torque);

            if (cr == CommandResultEnum.CommandCompleted)
            {
                PrintOk();
            }
            else
            {
                PrintCommandResultError(cr);
            }
        }

        private void ProcessGetTorquePercent()
        {
            // Torque percent is an int and is printed without formatting.
            int torque = SelectedInstrument.GetMaxTorque_percent();
            StringBuilder screenOutput = new StringBuilder("--torque-percent = ");
            screenOutput.Append(torque.ToString());
            Console.WriteLine(screenOutput);
        }

        #endregion set_methods

        #region print_methods
        /// <summary>
        /// These three helpers mark the run as failed by setting the exit code to -1, but they do
        /// not stop it.
        /// </summary>
        private void PrintOptionDoesNotSupportQuery()
        {
            Console.WriteLine("This option does not support query.");
            Environment.ExitCode = -1;
        }
        private void PrintOptionIsReadOnly()
        {
            Console.WriteLine("This option is read only.");
            Environment.ExitCode = -1;
        }
        private void PrintOptionIsQueryOnly()
        {
            Console.WriteLine("This option is query only.");
            Environment.ExitCode = -1;
        }

        private void PrintMotionStarted()
        {
            Console.WriteLine("Motion started.");
        }

        /// <summary>
        /// Only the three known failure results get text; any other value, including
        /// CommandCompleted, falls to default and prints a bare "ERROR: ". The exit code is not
        /// changed here.
        /// </summary>
        private void PrintCommandResultError(CommandResultEnum result)
        {
            StringBuilder screenoutput = new StringBuilder("ERROR: ");
            switch (result)
            {
                case CommandResultEnum.CommandFailed:
                    screenoutput.Append("command failed.");
                    break;

                case CommandResultEnum.CommandRejected_parameterOutOfRange:
                    screenoutput.Append("parameter out of range.");
                    break;

                case CommandResultEnum.CommandRejected_systemBusy:
                    screenoutput.Append("command rejected because system is moving.");
                    break;

                default:
                    break;
            }
            Console.WriteLine(screenoutput.ToString());
        }

        private void PrintOk()
        {
            Console.WriteLine("OK");
        }
        #endregion

        #region helper_methods
        /// <summary>
        /// True when every character is 0-9, a-f or A-F; an empty sequence has nothing to reject,
        /// so it returns true.
        /// </summary>
        private Boolean _isStringAllHex(IEnumerable<char> chars )
        {
            foreach (char c in chars)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For each connected instrument, prints its number-and-model line, then either the
        /// setting's value or a not-supported line for MDT-4000 entries, then a blank separator
        /// line.
        /// </summary>
        private void QueryConnectedInstrumentsAndPrintValue(MDT4000Setting whichSetting)
        {
            foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
            {
                PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                Console.WriteLine(InstrumentNumberAndTypeText(ptdInfo));
                if (ptdInfo.ModelTypeEnum == InstrumentType.MDT_4000)
                {
                    MDT4000InstrumentCommandInfo instCmdInfo;
                    instCmdInfo = _MDT4000InstrumentCmdCollection.FindInstrumentCommandInfo_MDT_4000(whichSetting);

                    if (!QueryInstrumentAndPrintValue_MDT_4000(instCmdInfo, ptdInfo.InstrumentConnectionNumber))
                    {
                        Console.WriteLine(this._settingToLongNameMap[whichSetting] + " (option not supported)");
                    }
                }
                Console.WriteLine(" ");
            }
        }

        /// <summary>
        /// Returns false without querying when the command info is null or the setting fails the
        /// per-instrument check; otherwise prints the formatted value and returns true.
        /// </summary>
        private Boolean QueryInstrumentAndPrintValue_MDT_4000(MDT4000InstrumentCommandInfo queryCommand, int instrumentNumber)
        {
            Boolean optionFound = false;
            MDT4000Setting setting = MDT4000Setting.INVALID_SETTING;
            if (queryCommand != null)
            {
                setting = queryCommand.InstrumentSetting;

                if (optionValidForSpecificInstruments(setting, instrumentNumber))
                {
                    Console.WriteLine(QueryInstrument_MDT_4000(queryCommand, instrumentNumber));
                    optionFound = true;
                }
            }
            return optionFound;
        }

        private String QueryInstrument_MDT_4000(MDT4000InstrumentCommandInfo queryCommand, int instrumentNumber)
        {
            String returnResult;
            MDT4000Control instrument = (MDT4000Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
            returnResult = instrument.QueryInstrument(queryCommand.InstrumentSetting);
            // Keeps the text after the first '=' of the reply, so "X=42" becomes "42"; with no
            // '=', IndexOf gives -1 and Substring(0) keeps the whole reply.
            returnResult = returnResult.Substring((returnResult.IndexOf('=')) + 1);
            StringBuilder screenOutput = new StringBuilder();
            // The result reads as the command's long name, a space, then the value.
            screenOutput.Append(queryCommand.LongName);
            screenOutput.Append(" ");
            screenOutput.Append(returnResult);
            return screenOutput.ToString();
        }

        /// <summary>
        /// With one instrument, writes exactly the given file from instrument 0. With several,
        /// writes one file per instrument, adding an underscore and the serial number before the
        /// extension, e.g. cfg.txt with serial 1234 gives cfg_1234.txt.
        /// </summary>
        private void SaveCurrentSettingsToFile(String filename)
        {
            int instrumentCount = this._MDT4000InstrumentList.Count;

            if (instrumentCount == 1)
            {
                TextWriter saveFile = null;
                StringBuilder screenOutput = new StringBuilder();
                try
                {
                    saveFile = new StreamWriter(filename);
                }
                catch (Exception)
                {
                    screenOutput.Clear();
                    screenOutput.Append("ERROR: unable to create file:");
                    screenOutput.Append(filename);
                    Console.WriteLine(screenOutput.ToString());
                    return;
                }
                screenOutput.Clear();
                screenOutput.Append("Saving current settings to: ");
                screenOutput.Append(filename);
                Console.WriteLine(screenOutput.ToString());
                queryInstrumentValuesAndSaveToFile(saveFile, 0);
                saveFile.Flush();
                saveFile.Close();
                Console.WriteLine("Save completed.");
            }
            else
            {
                foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                {
                    PtdInstrumentInfo instInfo = instrumentInfo.getInstrumentInfo();

                    // GetFileNameWithoutExtension drops any directory, so per-instrument files are
                    // created relative to the working directory: out\cfg.txt becomes cfg_1234.txt,
                    // not out\cfg_1234.txt.
                    String filename_without_ext = Path.GetFileNameWithoutExtension(filename);
                    String file_extension = Path.GetExtension(filename);
                    String instrument_specific_name = filename_without_ext + "_" + instInfo.SerialNumberString + file_extension;
                    TextWriter saveFile = null;
                    StringBuilder screenOutput = new StringBuilder();
                    try
                    {
                        saveFile = new StreamWriter(instrument_specific_name);
                    }
                    catch (Exception)
                    {
                        screenOutput.Clear();
                        screenOutput.Append("ERROR: unable to create file:");
                        screenOutput.Append(instrument_specific_name);
                        Console.WriteLine(screenOutput.ToString());
                        // A file that cannot be created ends the whole save, so instruments later
                        // in the list get no file.
                        return;
                    }
                    screenOutput.Clear();
                    screenOutput.Append("Saving current settings to: ");
                    screenOutput.Append(instrument_specific_name);
                    Console.WriteLine(screenOutput.ToString());
                    queryInstrumentValuesAndSaveToFile(saveFile, instInfo.InstrumentConnectionNumber);
                    saveFile.Flush();
                    saveFile.Close();
                    Console.WriteLine("Save completed.");
                }
            }
        }

        /// <summary>
        /// Writes a comment header, then one line per command in the command list, echoing each
        /// line to the console. instrumentNumber is used as the list index for the header data and
        /// as the map key for the queries.
        /// </summary>
        private void queryInstrumentValuesAndSaveToFile(TextWriter saveFile, int instrumentNumber)
        {
            InstrumentType instrument_type = GetInstrumentTypeForSpecificInstrument(instrumentNumber);
            PtdInstrumentInfo instInfo = _MDT4000InstrumentList[instrumentNumber].getInstrumentInfo();


            saveFile.WriteLine("//-------------------------------------");
            // The date is formatted with the invariant culture set in Main, so its layout does not
            // depend on the machine's regional settings.
            saveFile.WriteLine("// File date:       " + DateTime.Now.ToString());
            saveFile.WriteLine("// Instrument type: " + instrument_type.ToString());
            saveFile.WriteLine("// Instrument SN:   " + instInfo.SerialNumberString);
            saveFile.WriteLine("// Firmware ver:    " + instInfo.SwVerString);
            saveFile.WriteLine("//-------------------------------------");

            foreach (MDT4000InstrumentCommandInfo queryCommand in _MDT4000InstrumentCommandList)
            {
		        int foundOption = 1;
		        MDT4000Setting setting = queryCommand.InstrumentSetting;

		        if (foundOption != 0)
                {
                    String optionValueString = QueryInstrument_MDT_4000(queryCommand, instrumentNumber);
                    Console.WriteLine(optionValueString);
                    saveFile.WriteLine(optionValueString);
                }
            }
        }

        private void PrintCLIVersionInfo()
        {
            if (!this._cliVersionInfoDisplayed)
            {
                this._cliVersionInfoDisplayed = true;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Example Instruments, Inc, " + MODEL_NUMBER_STRING + " Control Utility");
                sb.AppendLine("Version " + CLIVersionString);
                Console.WriteLine(sb.ToString());
            }
        }


        private void PrintHelpUsageLine()
        {
            Console.WriteLine("\n/? or --help for usage information");
        }

        /// <summary>
        /// Checks each instrument's connection number as decimal text, then its serial number,
        /// using exact case-sensitive string equality, and returns the first match's connection
        /// number. "2" matches connection 2 before any serial is checked; "02" or " 2" matches only
        /// a serial number equal to that exact text.
        /// </summary>
        private int GetInstrumentNumberFromString(string searchString)
        {
            int returnVal = -1; // -1 = not found
            foreach ( IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
            {
                PtdInstrumentInfo ptdInfo = instrumentInfo.getInstrumentInfo();
                if( string.Equals(ptdInfo.InstrumentConnectionNumber.ToString(), searchString) )
                {
                    returnVal = ptdInfo.InstrumentConnectionNumber;
                    break;
                }
                else if ( ptdInfo.SerialNumberString.Equals(searchString) )
                {
                    returnVal = ptdInfo.InstrumentConnectionNumber;
                    break;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// The first selected instrument, or the first connected one when none was selected; the
        /// selected number is used as a list index, as restore and save-defaults use it.
        /// </summary>
        private IMDT4000DotNetInterface SelectedInstrument
        {
            get
            {
                // ProcessCommandLineOptions runs only when the list is non-empty, so index 0
                // exists in the default case.
                int instNumber = (this._userSpecifiedInstrumentNumberList.Count >= 1) ? this._userSpecifiedInstrumentNumberList[0] : 0;
                return _MDT4000InstrumentList[instNumber];
            }
        }

        private InstrumentType GetInstrumentTypeForSpecificInstrument(int instrumentNumber)
        {
            InstrumentType returnInstType;
            // Looks up by list index, not by connection number.
            PtdInstrumentInfo info = _MDT4000InstrumentList[instrumentNumber].getInstrumentInfo();
            returnInstType = info.ModelTypeEnum;
            return returnInstType;
        }

        /// <summary>
        /// Returns false if any MDT-4000 in the list fails the command collection's setting check,
        /// or if a SystemException is raised while checking; an empty list returns true. The check
        /// takes only the setting, so every instrument gets the same answer.
        /// </summary>
        private Boolean optionValidForAllConnectedInstruments(MDT4000Setting setting)
        {
            Boolean returnResult = true;

            try
            {
                foreach (IMDT4000DotNetInterface instrumentInfo in _MDT4000InstrumentList)
                {
                    if (instrumentInfo.getInstrumentInfo().ModelTypeEnum == InstrumentType.MDT_4000)
                    {
                        if (!(this._MDT4000InstrumentCmdCollection.isSettingValid(setting)))
                        {
                            returnResult = false;
                        }
                    }
                }
            }
            catch (SystemException)
            {
                returnResult = false;
            }
            return (returnResult);
        }

        private Boolean valueIsValidForAllConnectedInstruments(MDT4000Setting whichSetting, Object testValue)
        {
            Boolean returnResult = true;
            
            return returnResult;
        }

        private Boolean optionValidForSpecificInstruments(MDT4000Setting allSetting, int instrumentNumber)
        {
            Boolean returnresult = true;
            return returnresult;
        }

        private Boolean isValueLegalForSpecificInstrument(MDT4000Setting whichSetting, int instrumentNumber, Object testValue)
        {
            Boolean returnresult = true;
            return returnresult;
        }

        /// <summary>
        /// Builds text such as "Instrument # 1 (model)", where the model comes from the type looked
        /// up with the connection number as a list index.
        /// </summary>
        private String InstrumentNumberAndTypeText(PtdInstrumentInfo instInfo)
        {
            InstrumentType instType = GetInstrumentTypeForSpecificInstrument(instInfo.InstrumentConnectionNumber);
            String instTypeString = InstrumentModelEnum.InstrumentTypeToModelString(instType);
            StringBuilder screenOutput = new StringBuilder();
            screenOutput.Append("Instrument # ");
            screenOutput.Append(instInfo.InstrumentConnectionNumber);
            screenOutput.Append(" (" + instTypeString + ")");
            return screenOutput.ToString();
        }

        /// <summary>
        /// Queries and prints every command in the command list for one MDT-4000, after a header
        /// line; other model types get just the header. It ends with a line holding a lone carriage
        /// return.
        /// </summary>
        private void ListSettingsForInstrument(PtdInstrumentInfo instInfo)
        {
            Console.WriteLine("Listing settings for " + InstrumentNumberAndTypeText(instInfo));

            if (instInfo.ModelTypeEnum == InstrumentType.MDT_4000)
            {
                foreach (MDT4000InstrumentCommandInfo queryCommand in this._MDT4000InstrumentCommandList)
                {
                    QueryInstrumentAndPrintValue_MDT_4000(queryCommand, instInfo.InstrumentConnectionNumber);
                }
            }
            Console.WriteLine("\r");
        }

        private void PrintNonSupportedOptionString(MDT4000Setting setting, List<int> instNumber)
        {
            String optString = this._settingToLongNameMap[setting];
            PtdInstrumentInfo instInfo = this._MDT4000InstrumentList[instNumber[0]].getInstrumentInfo(); // zero index because have to only have one instrument specified for commands not supported by all instruments.  
            StringBuilder screenOutput = new StringBuilder();
            screenOutput.Append(instInfo.ModelString);
            screenOutput.Append(" does not support option: ");
            screenOutput.Append(optString);
            Console.WriteLine(screenOutput.ToString());
        }
        /// <summary>
        /// Used when the setting fails across all instruments and there is no single selection to
        /// fall back to.
        /// </summary>
        private void PrintAllInstNoSupport(MDT4000Setting setting)
        {
            String optString = this._settingToLongNameMap[setting];
            Console.WriteLine("Option: " + optString + " is not supported by all connected instruments.");
        }
        /// <summary>
        /// Only Single and Int32 values become text; for any other type valueString stays null,
        /// StringBuilder.Append adds nothing, and the message shows a blank after "Value:".
        /// </summary>
        private void PrintAllInstDoNotSupportValue(MDT4000Setting whichSetting, Object testValue)
        {
            String optString = this._settingToLongNameMap[whichSetting];
            String valueString = null;

            if (testValue is Single)
            {
                valueString = ((Single)testValue).ToString();
            }
            else if (testValue is Int32)
            {
                valueString = ((Int32)testValue).ToString();
            }
            StringBuilder screenOutput = new StringBuilder();
            screenOutput.Append("Value: ");
            screenOutput.Append(valueString); 
            screenOutput.Append(" for option: ");
            screenOutput.Append(optString);
            screenOutput.Append(" is out of range for all connected instruments.");
            Console.WriteLine(screenOutput.ToString());
        }
        /// <summary>
        /// Supported when all connected instruments accept the setting. Otherwise, with exactly one
        /// selection, that instrument's own check decides and a model-specific message is printed
        /// on failure; with zero or several selections, a general message is printed. Both message
        /// cases return false.
        /// </summary>
        private Boolean isSettingSupported(MDT4000Setting whichSetting, List<int> whichInstruments)
        {
            Boolean returnValue = false;

            if (this.optionValidForAllConnectedInstruments(whichSetting))
            {
                returnValue = true;
            }
            else if (1 == this._userSpecifiedInstrumentNumberList.Count)
            {
                if (this.optionValidForSpecificInstruments(whichSetting, this._userSpecifiedInstrumentNumberList[0]))
                {
                    returnValue = true;
                }
                else
                {
                    this.PrintNonSupportedOptionString(whichSetting, this._userSpecifiedInstrumentNumberList);
                }
            }
            else
            {
                this.PrintAllInstNoSupport(whichSetting);
            }
            return returnValue;
        }
        private Boolean rangeCheckValue(MDT4000Setting whichSetting, List<int> whichInstruments, Object testValue)
        {
            Boolean returnValue = true;
            return returnValue;
        }

        private void CaptureScreenToFile(string filename, int instrumentNumber)
        {
            // Acts only when exactly one instrument is connected, then reaches its control object
            // through list index 0 and map key 0; two or more instruments print an error instead.
            if (1 == _MDT4000InstrumentList.Count)
            {
                if (_MDT4000InstrumentList[0].getInstrumentInfo().ModelTypeEnum == InstrumentType.MDT_4000)
                {
                    MDT4000Control MDT4000Control = (MDT4000Control)_instrumentNumberToControlInterfaceMap[0];
                    MDT4000Control.SaveScreenCaptureToFile(filename);
                }
                else
                {
                    Console.WriteLine("The connected instrument does not support screen capture.");
                }
            }
            else
            {
                Console.WriteLine("ERROR - this command only works if there is 1 instrument connected.");
            }

        }



        #endregion helper_methods


    }
}
