// Stand-in for the maker's MDT4000DotNetInterface library and, behind it, a plain stand-in
// MDT-4000 turntable: no serial line is opened. The unit keeps its state as key=value lines in
// the file that its port names (see PtdInstrumentDetector), so what one run sets or starts is
// there for the next run. A motion runs at a fixed speed; its position follows from its start,
// its end and the time it started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;

using PtdCommonDotNet;

namespace MDT4000DotNetInterface
{
    public enum MDT4000Setting
    {
        INVALID_SETTING,
        GET_MOVING,
        GET_POSITION,
        SETTING_STEP_SIZE_DEG
    }

    public enum RotationDirection
    {
        NONE,
        CW,
        CCW
    }

    public enum CommandResultEnum
    {
        CommandCompleted,
        CommandFailed,
        CommandRejected_parameterOutOfRange,
        CommandRejected_systemBusy
    }

    public interface IMDT4000DotNetInterface
    {
        SerialPort GetInstrumentSerialPort();
        PtdInstrumentInfo getInstrumentInfo();
        bool IsSystemMoving();
        void StopMotion();
        double GetCurrentPosition_absDeg();
        CommandResultEnum SetCurrentPositionAsZero();
        CommandResultEnum Step(RotationDirection direction);
        CommandResultEnum GotoAbsPosition(double targetAbsPosition, RotationDirection direction);
        CommandResultEnum GotoClosestPosition(double targetAbsPosition);
        CommandResultEnum GotoHome();
        CommandResultEnum SetStepSize(double stepSize);
        double GetStepSize();
        CommandResultEnum SetMaxTorque_percent(int torque);
        int GetMaxTorque_percent();
    }

    public class MDT4000Control : IMDT4000DotNetInterface
    {
        public const double SpeedDegPerSecond = 30.0;

        private const int FactoryTorquePercent = 100;
        private const double FactoryStepSizeDeg = 1.0;
        private const int ScreenWidth = 320;
        private const int ScreenHeight = 240;

        private readonly SerialPort _port;
        private readonly int _connectionNumber;

        public MDT4000Control(SerialPort port, int connectionNumber)
        {
            _port = port;
            _connectionNumber = connectionNumber;
        }

        #region unit state

        /// <summary>
        /// The unit's settings and motion. Position and target are degrees from the zero reference,
        /// not wrapped; while still, target equals position.
        /// </summary>
        private class UnitState
        {
            public int TorquePercent = FactoryTorquePercent;
            public double StepSizeDeg = FactoryStepSizeDeg;
            public int PowerOnTorquePercent = FactoryTorquePercent;
            public double PowerOnStepSizeDeg = FactoryStepSizeDeg;
            public double PositionDeg;
            public double TargetDeg;
            public long MotionStartTicks;

            /// <summary>
            /// Where the platter is now; the target once the motion has had time to reach it.
            /// </summary>
            public double CurrentDeg()
            {
                double distance = TargetDeg - PositionDeg;
                double travelled = SpeedDegPerSecond * TimeSpan.FromTicks(DateTime.UtcNow.Ticks - MotionStartTicks).TotalSeconds;
                return travelled >= Math.Abs(distance) ? TargetDeg : PositionDeg + Math.Sign(distance) * travelled;
            }

            public bool IsMoving()
            {
                return CurrentDeg() != TargetDeg;
            }
        }

        private UnitState Load()
        {
            UnitState state = new UnitState();
            Dictionary<string, string> values = File.ReadAllLines(_port.PortName)
                .Where(line => line.Contains('='))
                .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
            CultureInfo inv = CultureInfo.InvariantCulture;
            string v;
            if (values.TryGetValue("torque_percent", out v)) state.TorquePercent = int.Parse(v, inv);
            if (values.TryGetValue("step_size_deg", out v)) state.StepSizeDeg = double.Parse(v, inv);
            if (values.TryGetValue("power_on_torque_percent", out v)) state.PowerOnTorquePercent = int.Parse(v, inv);
            if (values.TryGetValue("power_on_step_size_deg", out v)) state.PowerOnStepSizeDeg = double.Parse(v, inv);
            if (values.TryGetValue("position_deg", out v)) state.PositionDeg = double.Parse(v, inv);
            state.TargetDeg = values.TryGetValue("target_deg", out v) ? double.Parse(v, inv) : state.PositionDeg;
            if (values.TryGetValue("motion_start_ticks", out v)) state.MotionStartTicks = long.Parse(v, inv);
            return state;
        }

        private void Save(UnitState state)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            File.WriteAllLines(_port.PortName, new[]
            {
                "torque_percent=" + state.TorquePercent.ToString(inv),
                "step_size_deg=" + state.StepSizeDeg.ToString("R", inv),
                "power_on_torque_percent=" + state.PowerOnTorquePercent.ToString(inv),
                "power_on_step_size_deg=" + state.PowerOnStepSizeDeg.ToString("R", inv),
                "position_deg=" + state.PositionDeg.ToString("R", inv),
                "target_deg=" + state.TargetDeg.ToString("R", inv),
                "motion_start_ticks=" + state.MotionStartTicks.ToString(inv)
            });
        }

        /// <summary>
        /// Stores the changed state; CommandFailed when the file cannot be written.
        /// </summary>
        private CommandResultEnum TrySave(UnitState state)
        {
            try
            {
                Save(state);
                return CommandResultEnum.CommandCompleted;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return CommandResultEnum.CommandFailed;
            }
        }

        /// <summary>
        /// Starts a motion by the given degrees from where the platter is; rejected while moving.
        /// </summary>
        private CommandResultEnum StartMotion(Func<UnitState, double> degreesToMove)
        {
            UnitState state = Load();
            if (state.IsMoving())
            {
                return CommandResultEnum.CommandRejected_systemBusy;
            }
            state.PositionDeg = state.CurrentDeg();
            state.TargetDeg = state.PositionDeg + degreesToMove(state);
            state.MotionStartTicks = DateTime.UtcNow.Ticks;
            return TrySave(state);
        }

        /// <summary>
        /// An angle wrapped into [0, 360).
        /// </summary>
        private static double Wrap(double degrees)
        {
            return ((degrees % 360.0) + 360.0) % 360.0;
        }

        #endregion unit state

        #region IMDT4000DotNetInterface

        public SerialPort GetInstrumentSerialPort()
        {
            return _port;
        }

        public PtdInstrumentInfo getInstrumentInfo()
        {
            return PtdInstrumentDetector.DescribeUnit(_port, _connectionNumber, InstrumentType.MDT_4000);
        }

        public bool IsSystemMoving()
        {
            return Load().IsMoving();
        }

        public void StopMotion()
        {
            UnitState state = Load();
            state.PositionDeg = state.CurrentDeg();
            state.TargetDeg = state.PositionDeg;
            Save(state);
        }

        public double GetCurrentPosition_absDeg()
        {
            return Wrap(Load().CurrentDeg());
        }

        public CommandResultEnum SetCurrentPositionAsZero()
        {
            UnitState state = Load();
            if (state.IsMoving())
            {
                return CommandResultEnum.CommandRejected_systemBusy;
            }
            state.PositionDeg = 0;
            state.TargetDeg = 0;
            return TrySave(state);
        }

        /// <summary>
        /// One step size CCW (position grows) or CW (position falls).
        /// </summary>
        public CommandResultEnum Step(RotationDirection direction)
        {
            if (direction == RotationDirection.NONE)
            {
                return CommandResultEnum.CommandRejected_parameterOutOfRange;
            }
            return StartMotion(state => direction == RotationDirection.CCW ? state.StepSizeDeg : -state.StepSizeDeg);
        }

        /// <summary>
        /// To the angle turning only the given way, less than one turn.
        /// </summary>
        public CommandResultEnum GotoAbsPosition(double targetAbsPosition, RotationDirection direction)
        {
            if (targetAbsPosition < 0 || targetAbsPosition > 360 || direction == RotationDirection.NONE)
            {
                return CommandResultEnum.CommandRejected_parameterOutOfRange;
            }
            return StartMotion(state => direction == RotationDirection.CCW
                ? Wrap(targetAbsPosition - state.CurrentDeg())
                : -Wrap(state.CurrentDeg() - targetAbsPosition));
        }

        /// <summary>
        /// To the angle the shorter way round; targets from -360 to 0 count from 360.
        /// </summary>
        public CommandResultEnum GotoClosestPosition(double targetAbsPosition)
        {
            if (targetAbsPosition < -360 || targetAbsPosition > 360)
            {
                return CommandResultEnum.CommandRejected_parameterOutOfRange;
            }
            return StartMotion(state =>
            {
                double ccw = Wrap(targetAbsPosition - state.CurrentDeg());
                return ccw > 180 ? ccw - 360 : ccw;
            });
        }

        /// <summary>
        /// Back to the zero reference, unwinding every turn.
        /// </summary>
        public CommandResultEnum GotoHome()
        {
            return StartMotion(state => -state.CurrentDeg());
        }

        public CommandResultEnum SetStepSize(double stepSize)
        {
            if (stepSize < 0.1 || stepSize > 360)
            {
                return CommandResultEnum.CommandRejected_parameterOutOfRange;
            }
            UnitState state = Load();
            state.StepSizeDeg = stepSize;
            return TrySave(state);
        }

        public double GetStepSize()
        {
            return Load().StepSizeDeg;
        }

        public CommandResultEnum SetMaxTorque_percent(int torque)
        {
            if (torque < 10 || torque > 100)
            {
                return CommandResultEnum.CommandRejected_parameterOutOfRange;
            }
            UnitState state = Load();
            state.TorquePercent = torque;
            return TrySave(state);
        }

        public int GetMaxTorque_percent()
        {
            return Load().TorquePercent;
        }

        #endregion IMDT4000DotNetInterface

        #region unit commands

        public void RestoreFactoryDefaults()
        {
            UnitState state = Load();
            state.TorquePercent = FactoryTorquePercent;
            state.StepSizeDeg = FactoryStepSizeDeg;
            Save(state);
        }

        public void SaveCurrentSettingsAsPowerOnDefaults()
        {
            UnitState state = Load();
            state.PowerOnTorquePercent = state.TorquePercent;
            state.PowerOnStepSizeDeg = state.StepSizeDeg;
            Save(state);
        }

        /// <summary>
        /// Writes the screen as a 24-bit BMP; the stand-in's screen is blank (white).
        /// </summary>
        public void SaveScreenCaptureToFile(string filename)
        {
            const int headerSize = 14 + 40;
            int rowSize = (ScreenWidth * 3 + 3) / 4 * 4;
            int imageSize = rowSize * ScreenHeight;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(headerSize + imageSize);
                writer.Write(0);
                writer.Write(headerSize);
                writer.Write(40);
                writer.Write(ScreenWidth);
                writer.Write(ScreenHeight);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(imageSize);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                writer.Write(Enumerable.Repeat((byte)0xFF, imageSize).ToArray());
            }
        }

        /// <summary>
        /// Answers as the unit does: SETTING=value.
        /// </summary>
        public string QueryInstrument(MDT4000Setting setting)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (setting)
            {
                case MDT4000Setting.GET_MOVING:
                    return setting + "=" + (IsSystemMoving() ? "true" : "false");
                case MDT4000Setting.GET_POSITION:
                    return setting + "=" + GetCurrentPosition_absDeg().ToString("F1", inv);
                case MDT4000Setting.SETTING_STEP_SIZE_DEG:
                    return setting + "=" + GetStepSize().ToString(inv);
                default:
                    return setting + "=invalid setting";
            }
        }

        #endregion unit commands
    }
}
