// Stand-in for the maker's PtdCommonDotNet library, which cannot be had. There is no serial line
// here: the folder named by the setting MDT4000_STANDIN_DIR holds one file per connected
// stand-in MDT-4000 unit, its name the serial number (see MDT4000Control for the unit itself).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;

namespace PtdCommonDotNet
{
    public enum InstrumentType
    {
        MDT_4000
    }

    public static class InstrumentModelEnum
    {
        public static string InstrumentTypeToModelString(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.MDT_4000:
                    return "MDT-4000";
                default:
                    return instrumentType.ToString();
            }
        }
    }

    public class PtdInstrumentInfo
    {
        public InstrumentType ModelTypeEnum { get; set; }
        public string ModelString { get; set; }
        public string SerialNumberString { get; set; }
        public string SwVerString { get; set; }
        public int InstrumentConnectionNumber { get; set; }
        public SerialPort InstrumentSerialPort { get; set; }

        public void DisplayInfoOnConsole()
        {
            Console.WriteLine("Instrument # " + InstrumentConnectionNumber + ": " + ModelString + ", SN " + SerialNumberString + ", firmware " + SwVerString);
        }
    }

    public class PtdInstrumentDetector
    {
        /// <summary>
        /// The setting that names the folder of stand-in units.
        /// </summary>
        public const string StandInDirSetting = "MDT4000_STANDIN_DIR";

        internal const string StandInFirmwareVersion = "1.00";

        /// <summary>
        /// One entry per file in the stand-in folder, numbered from 0 in ordinal order of the
        /// names; no setting, no folder or no file gives an empty list.
        /// </summary>
        public List<PtdInstrumentInfo> ScanForPtdInstruments(InstrumentType instrumentType)
        {
            string folder = Environment.GetEnvironmentVariable(StandInDirSetting);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new List<PtdInstrumentInfo>();
            }

            return Directory.GetFiles(folder)
                .OrderBy(Path.GetFileName, StringComparer.Ordinal)
                .Select((path, number) => DescribeUnit(new SerialPort(path), number, instrumentType))
                .ToList();
        }

        /// <summary>
        /// What a unit on that port reports about itself.
        /// </summary>
        internal static PtdInstrumentInfo DescribeUnit(SerialPort port, int connectionNumber, InstrumentType instrumentType)
        {
            return new PtdInstrumentInfo
            {
                ModelTypeEnum = instrumentType,
                ModelString = InstrumentModelEnum.InstrumentTypeToModelString(instrumentType),
                SerialNumberString = Path.GetFileName(port.PortName),
                SwVerString = StandInFirmwareVersion,
                InstrumentConnectionNumber = connectionNumber,
                InstrumentSerialPort = port
            };
        }
    }
}
