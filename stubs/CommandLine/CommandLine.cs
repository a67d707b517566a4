// Stand-in for the maker's fork of the CommandLine parser library, which cannot be had. Written
// from what src/AllOptions.cs and src/MDT4000.cs call: multi-letter short names, IsHwSetting
// options that read when given bare and set when given a value, and the auto-built usage text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine
{
    /// <summary>
    /// Maps a property to the switch -shortName / --longName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; }
        public string LongName { get; }
        public bool Required { get; set; }
        public string HelpText { get; set; }

        /// <summary>
        /// A device setting: given without a value it is a query, listed by GetShortNameQueryList.
        /// </summary>
        public bool IsHwSetting { get; set; }
    }

    /// <summary>
    /// Marks the method that returns the usage text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public abstract class CommandLineOptionsBase
    {
        /// <summary>
        /// What the last parse found wrong, one line per bad option or argument.
        /// </summary>
        internal List<string> ParseErrors { get; } = new List<string>();

        internal List<string> QueryShortNames { get; } = new List<string>();

        /// <summary>
        /// Short names of the IsHwSetting options that were given without a value.
        /// </summary>
        public List<string> GetShortNameQueryList()
        {
            return new List<string>(QueryShortNames);
        }
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public TextWriter HelpWriter { get; }
    }

    public class CommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Fills the options from args. Returns false, after writing the usage text, when help was
        /// asked for or an argument was wrong.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            CommandLineOptionsBase optionsBase = options as CommandLineOptionsBase;
            List<string> errors = optionsBase != null ? optionsBase.ParseErrors : new List<string>();
            errors.Clear();
            optionsBase?.QueryShortNames.Clear();

            List<(PropertyInfo Property, OptionAttribute Option)> declared = DeclaredOptions(options);

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--help" || arg == "-?" || arg == "/?")
                {
                    errors.Clear();
                    WriteUsage(options);
                    return false;
                }

                string inlineValue = null;
                (PropertyInfo Property, OptionAttribute Option) match = default;
                if (arg.StartsWith("--"))
                {
                    string name = arg.Substring(2);
                    int equals = name.IndexOf('=');
                    if (equals >= 0)
                    {
                        inlineValue = name.Substring(equals + 1);
                        name = name.Substring(0, equals);
                    }
                    match = declared.FirstOrDefault(o => o.Option.LongName == name);
                }
                else if (arg.StartsWith("-") && arg.Length > 1)
                {
                    match = declared.FirstOrDefault(o => o.Option.ShortName == arg.Substring(1));
                }

                if (match.Property == null)
                {
                    errors.Add(arg + ": unknown option.");
                    continue;
                }

                Type type = Nullable.GetUnderlyingType(match.Property.PropertyType) ?? match.Property.PropertyType;
                if (type == typeof(bool))
                {
                    match.Property.SetValue(options, true);
                    if (match.Option.IsHwSetting)
                    {
                        optionsBase?.QueryShortNames.Add(match.Option.ShortName);
                    }
                    continue;
                }

                string value = inlineValue;
                if (value == null && i + 1 < args.Length && !(match.Option.IsHwSetting && IsOption(args[i + 1])))
                {
                    value = args[++i];
                }

                if (value == null)
                {
                    if (match.Option.IsHwSetting)
                    {
                        optionsBase?.QueryShortNames.Add(match.Option.ShortName);
                    }
                    else
                    {
                        errors.Add(arg + ": a value is required.");
                    }
                    continue;
                }

                object converted = Convert(value, type);
                if (converted == null)
                {
                    errors.Add(arg + ": '" + value + "' is not a valid " + type.Name + " value.");
                    continue;
                }
                match.Property.SetValue(options, converted);
            }

            if (errors.Count > 0)
            {
                WriteUsage(options);
                return false;
            }
            return true;
        }

        internal static List<(PropertyInfo Property, OptionAttribute Option)> DeclaredOptions(object options)
        {
            return options.GetType().GetProperties()
                .Select(p => (Property: p, Option: p.GetCustomAttribute<OptionAttribute>()))
                .Where(o => o.Option != null)
                .ToList();
        }

        /// <summary>
        /// A switch or help request; a negative number is a value.
        /// </summary>
        private static bool IsOption(string arg)
        {
            if (arg == "/?")
            {
                return true;
            }
            return arg.StartsWith("-") && !double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Returns null when the text does not convert to the type.
        /// </summary>
        private static object Convert(string value, Type type)
        {
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                string name = Enum.GetNames(type).FirstOrDefault(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));
                return name == null ? null : Enum.Parse(type, name);
            }
            try
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return null;
            }
        }

        private void WriteUsage(object options)
        {
            MethodInfo helpMethod = options.GetType().GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
            if (helpMethod != null && _settings.HelpWriter != null)
            {
                _settings.HelpWriter.WriteLine(helpMethod.Invoke(options, null));
            }
        }
    }
}

namespace CommandLine.Text
{
    /// <summary>
    /// The usage text: every option with its help text, then the parse errors if there are any.
    /// </summary>
    public class HelpText
    {
        private readonly StringBuilder _text = new StringBuilder();

        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            HelpText help = new HelpText();
            foreach (var option in CommandLineParser.DeclaredOptions(options))
            {
                string names = "-" + option.Option.ShortName + ", --" + option.Option.LongName;
                help._text.AppendLine("  " + names.PadRight(26) + " " + option.Option.HelpText);
            }
            help._text.AppendLine("  " + "--help".PadRight(26) + " Display this help screen.");
            onError?.Invoke(help);
            return help;
        }

        public static void DefaultParsingErrorsHandler(CommandLineOptionsBase options, HelpText current)
        {
            if (options.ParseErrors.Count > 0)
            {
                current._text.AppendLine();
                current._text.AppendLine("ERROR(S):");
                foreach (string error in options.ParseErrors)
                {
                    current._text.AppendLine("  " + error);
                }
            }
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
