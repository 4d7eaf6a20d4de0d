// Stand-in for the integration host's common types (prompts, attributes, processor values,
// licence data): the members this extension calls, kept in memory. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mongoose.Common
{
    public enum PromptSeverity
    {
        MayContinue,
        MayNotContinue
    }

    /// <summary>
    /// A message the host shows for a processor run.
    /// </summary>
    public class Prompt
    {
        public string Message { get; set; }

        public PromptSeverity Severity { get; set; }
    }

    /// <summary>
    /// Marks a configuration object whose own properties are validated with its owner's.
    /// </summary>
    public interface ITraversable
    {
    }
}

namespace Mongoose.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>
    /// Marks a secret setting; the real host stores it encrypted, this stand-in stores nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EncryptedStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationDefaultsAttribute : Attribute
    {
        public ConfigurationDefaultsAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }
    }
}

namespace Mongoose.Common.Data
{
    public class ProcessorValue
    {
        public string Key { get; set; }

        public string Group { get; set; }

        public string Aggregate { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// One store of processor values for the whole process, so every processor sees what another
    /// saved. It lives in memory only.
    /// </summary>
    public static class ProcessorValueSource
    {
        private static readonly List<ProcessorValue> Values = new List<ProcessorValue>();

        public static IEnumerable<ProcessorValue> Items
        {
            get
            {
                lock (Values)
                {
                    return Values.ToArray();
                }
            }
        }

        public static void Add(ProcessorValue value)
        {
            lock (Values)
            {
                Values.Add(value);
            }
        }

        /// <summary>
        /// The values are kept in memory and changed in place, so there is nothing to write.
        /// </summary>
        public static void Save()
        {
        }
    }
}

namespace Mongoose.Common.Data.Licensing
{
    /// <summary>
    /// A licence the host would hand to an extension; none is installed with this stand-in.
    /// </summary>
    public class ExtensionLicense
    {
    }
}
