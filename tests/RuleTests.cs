using Xunit;

namespace MDT4000CommandLineUtility.Tests
{
    /// <summary>
    /// The parse, selection and range rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Parse_BadValueOrUnknownSwitch_PrintsUsageWithErrorAndExitsWithOne()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                // The step-size line shows that a parse failure prints the full usage text as well
                // as an error section naming the switch and the bad value.
                var (output, exitCode) = units.Run("-tp", "abc");
                Assert.Equal(1, exitCode);
                Assert.Contains("-ss, --step-size", output);
                Assert.Contains("ERROR(S):", output);
                Assert.Contains("-tp: 'abc'", output);

                (output, exitCode) = units.Run("-x");
                Assert.Equal(1, exitCode);
                Assert.Contains("-x: unknown option.", output);

                (output, exitCode) = units.Run("-gp");
                Assert.Equal(1, exitCode);
                Assert.Contains("-gp: a value is required.", output);
            }
        }

        [Fact]
        public void Parse_BareSettingBeforeAnotherSwitchReads_ValueAfterItSets()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                // A bare -tp followed by another switch is read as a query that prints the current
                // value, while -ss 2 still runs and prints OK.
                string output = units.Run("-tp", "-ss", "2").Output;
                Assert.Contains("--torque-percent = 100", output);
                Assert.Contains("OK", output);
                // Here -5 is taken as the value of -tp and rejected by the range check, not by the
                // parser.
                Assert.Contains("ERROR: parameter out of range.", units.Run("-tp", "-5").Output);
            }
        }

        [Fact]
        public void Select_UnknownInstrument_PrintsErrorAndRunsNothingElse()
        {
            using (StandInUnits units = new StandInUnits("1001", "1002"))
            {
                string output = units.Run("-#", "7", "-tp", "40").Output;
                Assert.Contains("ERROR: Specified instrument # 7 is not connected.", output);
                // No OK shows that the failed selection stopped the -tp 40 job.
                Assert.DoesNotContain("OK", output);
                // Both reads still give 100, so the 40 never reached the unit.
                Assert.Contains("--torque-percent = 100", units.Run("-tp").Output);
                Assert.Contains("--torque-percent = 100", units.Run("-#", "1", "-tp").Output);
            }
        }

        [Fact]
        public void Goto_TargetOutside0To360_IsRejectedBeforeAnyMotion()
        {
            using (StandInUnits units = new StandInUnits("1001"))
            {
                Assert.Contains("ERROR: Invalid target position.  Valid range is [0.0 - 360.0] deg.", units.Run("-gp", "400").Output);
                Assert.Contains("ERROR: Invalid target position.", units.Run("-gs", "-400").Output);
                // No motion was started by either rejected target.
                Assert.Contains("--moving = false", units.Run("-m").Output);
            }
        }
    }
}
