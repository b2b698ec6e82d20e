// Stand-in for Prism Microsoft.Practices.Prism.Logging (Category, Priority, ILoggerFacade, TextLogger).
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes "time category: message. Priority: p." lines to a writer (the console by default).</summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter writer;

        public TextLogger()
            : this(Console.Out)
        {
        }

        public TextLogger(TextWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writer = writer;
        }

        public void Log(string message, Category category, Priority priority)
        {
            lock (writer)
            {
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:u} {1}: {2}. Priority: {3}.", DateTime.Now, category.ToString().ToUpperInvariant(), message, priority));
                writer.Flush();
            }
        }
    }
}
