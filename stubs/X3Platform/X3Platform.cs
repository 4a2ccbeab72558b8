// Stand-in for the maker's X3Platform library, which no registry serves: only what Program.cs calls.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace X3Platform.CommandLine
{
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public string LongName { get; private set; }

        public object DefaultValue { get; set; }

        public string HelpText { get; set; }
    }

    public sealed class HelpOptionAttribute : Attribute
    {
        public string HelpText { get; set; }
    }

    public sealed class ParserSettings
    {
        public TextWriter HelpWriter { get; set; }
    }

    public sealed class Parser
    {
        private readonly ParserSettings settings = new ParserSettings();

        public Parser(Action<ParserSettings> configuration)
        {
            configuration(settings);
        }

        public bool ParseArgumentsStrict(string[] args, object options, Action onFail)
        {
            PropertyInfo[] properties = options.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();

                if (option?.DefaultValue != null)
                {
                    property.SetValue(options, option.DefaultValue);
                }
            }

            for (int i = 0; i < args.Length; i++)
            {
                PropertyInfo property = Array.Find(properties, p => args[i] == "--" + p.GetCustomAttribute<OptionAttribute>()?.LongName);
                bool isFlag = property != null && property.PropertyType == typeof(bool);

                if (property == null || (!isFlag && ++i == args.Length))
                {
                    MethodInfo usage = Array.Find(options.GetType().GetMethods(), m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
                    settings.HelpWriter.WriteLine(usage.Invoke(options, null));
                    onFail();
                    return false;
                }

                property.SetValue(options, isFlag ? (object)true : args[i]);
            }

            return true;
        }
    }
}

namespace X3Platform.CommandLine.Text
{
    public sealed class HeadingInfo
    {
        private readonly string text;

        public HeadingInfo(string programName, string version)
        {
            text = String.Format("{0} {1}", programName, version);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class CopyrightInfo
    {
        private readonly string text;

        public CopyrightInfo(string author, int fromYear, int toYear)
        {
            text = String.Format("Copyright (C) {0}-{1} {2}", fromYear, toYear, author);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class HelpText
    {
        private readonly HeadingInfo heading;

        private readonly StringBuilder lines = new StringBuilder();

        public HelpText(HeadingInfo heading)
        {
            this.heading = heading;
        }

        public bool AdditionalNewLineAfterOption { get; set; }

        public CopyrightInfo Copyright { get; set; }

        public void AddPreOptionsLine(string line)
        {
            lines.AppendLine(line);
        }

        // One line for each option, then --help; call it after the pre-options lines.
        public void AddOptions(object options)
        {
            lines.AppendLine();

            foreach (PropertyInfo property in options.GetType().GetProperties())
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();

                if (option != null)
                {
                    AddOption(option.LongName, option.DefaultValue == null ? "" : String.Format("(Default: {0}) ", option.DefaultValue), option.HelpText);
                }
            }

            foreach (MethodInfo method in options.GetType().GetMethods())
            {
                HelpOptionAttribute help = method.GetCustomAttribute<HelpOptionAttribute>();

                if (help != null)
                {
                    AddOption("help", "", help.HelpText);
                }
            }
        }

        private void AddOption(string longName, string defaultText, string helpText)
        {
            lines.AppendLine(String.Format("  --{0,-12}{1}{2}", longName, defaultText, helpText));

            if (AdditionalNewLineAfterOption)
            {
                lines.AppendLine();
            }
        }

        public static implicit operator string(HelpText helpText)
        {
            return String.Format("{0}{1}{2}{1}{3}", helpText.heading, Environment.NewLine, helpText.Copyright, helpText.lines);
        }
    }
}

namespace X3Platform.Util
{
    public static class CommandLineHelper
    {
        public enum Foreground
        {
            Default,
            DarkYellow
        }

        public static void SetTextColor(Foreground color)
        {
            if (color == Foreground.Default)
            {
                Console.ResetColor();
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.DarkYellow;
            }
        }
    }
}
