using System;
using System.Globalization;
using System.IO;

using Xunit;

namespace MDT4000CommandLineUtility.Tests
{
    /// <summary>
    /// One test per job of shared/jobs.md, each running the built program against stand-in units.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Returns the number printed after the 21-character marker "--current-position = ".
        /// Everything from the marker to the end of the output is parsed, so nothing may follow the
        /// position in the output. The assertion passes the whole output as its message, so a
        /// failure shows what was printed.
        /// </summary>
        private static double Position(StandInUnits units, params string[] args)
        {
            string output = units.Run(args).Output;
            int at = output.IndexOf("--current-position = ", StringComparison.Ordinal);
            Assert.True(at >= 0, output);
            return double.Parse(output.Substring(at + 21).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Polls -m up to 100 times with an empty loop body. If the unit is still moving after 100
        /// polls, the loop ends without failing, and the caller's next position check fails
        /// instead.
        /// </summary>
        private static void WaitUntilStill(StandInUnits units)
        {
            for (int poll = 0; poll < 100 && !units.Run("-m").Output.Contains("--moving = false"); poll++)
            {
            }
        }

        [Fact]
        public void Start_NoOptions_PrintsBannerEachUnitAndUsageLine()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                string output = units.Run().Output;
                Assert.Contains("Example Instruments, Inc, MDT-4000 Control Utility", output);
                Assert.Contains("Version 1.0.0" + Environment.NewLine, output);
                Assert.Contains("Instrument # 0: MDT-4000, SN 1001", output);
                Assert.Contains("Instrument # 1: MDT-4000, SN 1002", output);
                Assert.Contains("/? or --help for usage information", output);
            }
            using (StandInUnits none = new StandInUnits())
            {
                Assert.Contains("No MDT-4000 Instruments Found", none.Run().Output);
            }
        }

        /// <summary>
        /// The help request clears any errors gathered so far before the usage text is written, so
        /// no ERROR section appears.
        /// </summary>
        [Fact]
        public void Usage_HelpListsEveryOptionAndExitsWithOne()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                var (output, exitCode) = units.Run("/?");
                Assert.Equal(1, exitCode);
                Assert.Contains("-tp, --torque-percent", output);
                Assert.Contains("Unwind to the zero reference position.", output);
                Assert.DoesNotContain("ERROR", output);
            }
        }

        /// <summary>
        /// "-# 1" and "-# 1002" both select the second unit, one by number and one by serial. The
        /// last run has no -#, and its output still shows 100, the factory value that unit 1001 was
        /// never moved from.
        /// </summary>
        [Fact]
        public void Select_ByNumberOrSerial_SendsLaterCommandsToThatUnit()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                Assert.Contains("OK", units.Run("-#", "1", "-tp", "40").Output);
                Assert.Contains("--torque-percent = 40", units.Run("-#", "1002", "-tp").Output);
                Assert.Contains("--torque-percent = 100", units.Run("-tp").Output);
            }
        }

        [Fact]
        public void Identify_ListsEveryUnit()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                string output = units.Run("-i").Output;
                Assert.Contains("SN 1001", output);
                Assert.Contains("SN 1002", output);
            }
        }

        /// <summary>
        /// The first -r with -# resets only unit 1, so unit 0 keeps 30. The second -r has no -#,
        /// and afterwards unit 0 is back at 100 and 1.0.
        /// </summary>
        [Fact]
        public void Restore_SelectedUnitOrEveryUnit_BackToFactoryValues()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                units.Run("-#", "0", "-tp", "30", "-ss", "2.5");
                units.Run("-#", "1", "-tp", "30");

                units.Run("-#", "1", "-r");
                Assert.Contains("--torque-percent = 30", units.Run("-#", "0", "-tp").Output);
                Assert.Contains("--torque-percent = 100", units.Run("-#", "1", "-tp").Output);

                units.Run("-r");
                // A bare -tp is read as a query here, not given "-ss" as its value: for a hardware
                // setting, the next argument counts as a switch because it starts with - and is
                // not a number.
                string output = units.Run("-#", "0", "-tp", "-ss").Output;
                Assert.Contains("--torque-percent = 100", output);
                Assert.Contains("--step-size = 1.0", output);
            }
        }

        [Fact]
        public void SaveDefaults_StoresCurrentSettingsAsPowerOnDefaults()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                units.Run("-tp", "60");
                units.Run("-sd");
                Assert.Contains("power_on_torque_percent=60", File.ReadAllText(units.UnitFile("1001")));
                Assert.Contains("power_on_torque_percent=100", File.ReadAllText(units.UnitFile("1002")));
            }
        }

        /// <summary>
        /// The size field at bytes 2 to 5 must equal the file length. For the 320 by 240 blank
        /// screen, rows pad to (960+3)/4*4 = 960 bytes, the image is 960*240 = 230400 bytes, and
        /// the file is 54 + 230400 = 230454 bytes. The second capture names a folder that does not
        /// exist, and the test expects an ERROR line and a non-zero exit code.
        /// </summary>
        [Fact]
        public void ScreenCapture_OneUnitWritesBitmap_TwoUnitsIsAnError()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                units.Run("-sc", "shot.bmp");
                byte[] bitmap = File.ReadAllBytes(Path.Combine(units.WorkDir, "shot.bmp"));
                Assert.Equal((byte)'B', bitmap[0]);
                Assert.Equal((byte)'M', bitmap[1]);
                Assert.Equal(bitmap.Length, BitConverter.ToInt32(bitmap, 2));

                var (output, exitCode) = units.Run("-sc", Path.Combine("missing", "shot.bmp"));
                Assert.StartsWith("ERROR: ", output);
                Assert.NotEqual(0, exitCode);
            }
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                Assert.Contains("ERROR - this command only works if there is 1 instrument connected.", units.Run("-sc", "shot.bmp").Output);
                Assert.False(File.Exists(Path.Combine(units.WorkDir, "shot.bmp")));
            }
        }

        /// <summary>
        /// A 180-degree motion takes 6 s at 30 degrees per second, so the runs that follow see it
        /// still moving. While moving, both the goto and set-zero commands are answered with the
        /// busy rejection.
        /// </summary>
        [Fact]
        public void Moving_TrueDuringMotion_AndMotionCommandsAreRejected()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("--moving = false", units.Run("-m").Output);
                units.Run("-gp", "180");
                Assert.Contains("--moving = true", units.Run("--moving").Output);
                Assert.Contains("ERROR: command rejected because system is moving.", units.Run("-gn", "10").Output);
                Assert.Contains("ERROR: command rejected because system is moving.", units.Run("-sz").Output);
            }
        }

        /// <summary>
        /// Once stopped, target equals position, so two reads give exactly the same value.
        /// </summary>
        [Fact]
        public void StopMotion_KeepsThePositionReached()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                units.Run("-gp", "180");
                units.Run("-sm");
                Assert.Contains("--moving = false", units.Run("-m").Output);
                double stopped = Position(units, "-cp");
                Assert.InRange(stopped, 0.1, 179.9);
                Assert.Equal(stopped, Position(units, "--current-position"));
            }
        }

        [Fact]
        public void CurrentPosition_NewUnitIsAtZero()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("--current-position = 0.0", units.Run("-cp").Output);
            }
        }

        /// <summary>
        /// Set-zero makes both position and target 0, wherever the stop left the platter.
        /// </summary>
        [Fact]
        public void SetZero_CurrentSpotBecomesZero()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                units.Run("-gn", "90");
                units.Run("-sm");
                Assert.Contains("OK", units.Run("-sz").Output);
                Assert.Equal(0.0, Position(units, "-cp"));
            }
        }

        [Fact]
        public void TorquePercent_SetReadAndOutOfRange()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("OK", units.Run("--torque-percent=50").Output);
                Assert.Contains("--torque-percent = 50", units.Run("-tp").Output);
                Assert.Contains("ERROR: parameter out of range.", units.Run("-tp", "5").Output);
                Assert.Contains("--torque-percent = 50", units.Run("-tp").Output);
            }
        }

        [Fact]
        public void StepSize_SetReadAndOutOfRange()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("OK", units.Run("-ss", "2.5").Output);
                Assert.Contains("--step-size = 2.5", units.Run("-ss").Output);
                Assert.Contains("ERROR: parameter out of range.", units.Run("-ss", "0.05").Output);
            }
        }

        /// <summary>
        /// With step size 3, CCW sets the target to 0 + 3 and CW sets it to 3 - 3. A finished
        /// motion reports its target exactly, so exact equality can be tested.
        /// </summary>
        [Fact]
        public void Step_MovesOneStepEachWay()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                units.Run("-ss", "3");
                Assert.Contains("Motion started.", units.Run("-st", "CCW").Output);
                WaitUntilStill(units);
                Assert.Equal(3.0, Position(units, "-cp"));
                Assert.Contains("Motion started.", units.Run("-st", "cw").Output);
                WaitUntilStill(units);
                Assert.Equal(0.0, Position(units, "-cp"));
            }
        }

        /// <summary>
        /// From 0, CCW to 90 moves by Wrap(90 - 0) = 90. A stop right after the start lands between
        /// 0.1 and 89.9.
        /// </summary>
        [Fact]
        public void GotoPositive_TurnsCcwTowardTheTarget()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("Motion started.", units.Run("-gp", "90").Output);
                Assert.InRange(Position(units, "-sm", "-cp"), 0.1, 89.9);
            }
        }

        /// <summary>
        /// From 0, CW to 90 moves by -Wrap(0 - 90) = -270. A negative position such as -10 reads as
        /// 350, hence the range 90.1 to 359.9.
        /// </summary>
        [Fact]
        public void GotoNegative_TurnsCwTowardTheTarget()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("Motion started.", units.Run("-gn", "90").Output);
                Assert.InRange(Position(units, "-sm", "-cp"), 90.1, 359.9);
            }
        }

        /// <summary>
        /// "-90" is taken as the value of -gs because it parses as a number. Wrap(-90 - 0) = 270 is
        /// more than 180, so the move is 270 - 360 = -90, clockwise, and early stops read between
        /// 270.1 and 359.9.
        /// </summary>
        [Fact]
        public void GotoShortest_NegativeTargetCountsFrom360_TakesTheShorterWay()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("Motion started.", units.Run("-gs", "-90").Output);
                Assert.InRange(Position(units, "-sm", "-cp"), 270.1, 359.9);
            }
        }

        /// <summary>
        /// The file holds only position_deg, so the target defaults to 720 and the unit is still.
        /// Home moves by -720, which takes 24 s. A stop within the first 180 degrees leaves, for
        /// example, 715, which reads 355.
        /// </summary>
        [Fact]
        public void GotoHome_UnwindsEveryTurn()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                // A unit two turns CCW from its zero reference: it reads 0.0, yet is not home.
                File.WriteAllText(units.UnitFile("1001"), "position_deg=720");
                Assert.Equal(0.0, Position(units, "-cp"));
                Assert.Contains("Motion started.", units.Run("-gh").Output);
                Assert.InRange(Position(units, "-sm", "-cp"), 180.0, 359.9);
            }
        }
    }
}
