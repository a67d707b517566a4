/*
 * Pairs instrument settings with the short and long switch names used on the command line. The
 * collection builds a fixed list in its constructor, and its lookups scan that list for a matching
 * InstrumentSetting. The names repeat those declared on the Option attributes in AllOptions, so
 * the two must be changed together.
 */
using System.Collections.Generic;

using CommandLine;
using CommandLine.Text;

using MDT4000DotNetInterface;

namespace MDT4000CommandLineUtility
{
    /// <summary>
    /// One entry pairing a setting with its switch names; all properties have public setters.
    /// </summary>
    class MDT4000InstrumentCommandInfo
    {
        public MDT4000InstrumentCommandInfo(MDT4000Setting whichSetting, string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
            InstrumentSetting = whichSetting;
        }

        public string ShortName { get; set; }
        public string LongName { get; set; }
        public MDT4000Setting InstrumentSetting { get; set; }
    }

    class MDT4000InstrumentCommandCollection
    {
        /// <summary>
        /// Filled once by the constructor and not replaced afterwards.
        /// </summary>
        List<MDT4000InstrumentCommandInfo> _MDT4000InstrumentCommandList = null;

        public MDT4000InstrumentCommandCollection()
        {
            _MDT4000InstrumentCommandList = BuildMDT4000InstrumentCommandList();
        }

        private List<MDT4000InstrumentCommandInfo> BuildMDT4000InstrumentCommandList()
        {
            // Lists only three settings, so any other setting gets null, "invalid setting" or
            // false from the lookups below.
            List<MDT4000InstrumentCommandInfo> mdt4000commandList = new List<MDT4000InstrumentCommandInfo>()
            {
                new MDT4000InstrumentCommandInfo(MDT4000Setting.GET_MOVING, "m", "moving"),
                new MDT4000InstrumentCommandInfo(MDT4000Setting.GET_POSITION, "cp", "current-position"),
                new MDT4000InstrumentCommandInfo(MDT4000Setting.SETTING_STEP_SIZE_DEG, "ss", "step-size")

            };

            return mdt4000commandList;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so changes made by a caller show up
        /// in later lookups.
        /// </summary>
        public List<MDT4000InstrumentCommandInfo> GetMDT4000InstrumentCommandList()
        {
            return _MDT4000InstrumentCommandList;
        }

        /// <summary>
        /// Stops at the first match and returns null when the setting is not listed.
        /// </summary>
        public MDT4000InstrumentCommandInfo FindInstrumentCommandInfo_MDT_4000(MDT4000Setting whichSetting)
        {
            MDT4000InstrumentCommandInfo outputSetting = null;

            foreach (MDT4000InstrumentCommandInfo settingInfo in _MDT4000InstrumentCommandList)
            {
                if (settingInfo.InstrumentSetting == whichSetting)
                {
                    outputSetting = settingInfo;
                    break;
                }
            }

            return outputSetting;
        }

        /// <summary>
        /// The loop has no break, so the last match wins; for example, GET_MOVING yields "moving",
        /// and an unlisted setting yields "invalid setting".
        /// </summary>
        public string GetLongNameForSetting(MDT4000Setting whichSetting)
        {
            string outputLongName = "invalid setting";

            foreach (MDT4000InstrumentCommandInfo settingInfo in _MDT4000InstrumentCommandList)
            {
                if (settingInfo.InstrumentSetting == whichSetting)
                {
                    outputLongName = settingInfo.LongName;
                }
            }

            return outputLongName;
        }

        /// <summary>
        /// True exactly when FindInstrumentCommandInfo_MDT_4000 would return a non-null entry for
        /// the same setting.
        /// </summary>
        public bool isSettingValid(MDT4000Setting instrumentSetting)
        {
            bool isValid = false;

            foreach (MDT4000InstrumentCommandInfo settingInfo in _MDT4000InstrumentCommandList)
            {
                if (settingInfo.InstrumentSetting == instrumentSetting)
                {
                    isValid = true;
                    break;
                }
            }

            return isValid;
        }

    }
}
