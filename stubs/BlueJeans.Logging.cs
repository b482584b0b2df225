// Stand-in for the BlueJeans logging library: only the members WelvoNor calls. LazyLogger writes
// each line with its level and its logger name to standard error.
using System;
using System.Reflection;
using BlueJeans.Logging.Attributes;
using BlueJeans.Logging.Interfaces;

namespace BlueJeans.Logging.Interfaces
{
    public interface ILogger
    {
        void Trace(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    /// <summary>
    /// The app's logging provider, handed on to the media client.
    /// </summary>
    public interface ILoggerFacade
    {
    }
}

namespace BlueJeans.Logging.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LoggerAttribute : Attribute
    {
        public string Name { get; set; }
    }
}

namespace BlueJeans.Logging
{
    /// <summary>
    /// A logger named by its class's LoggerAttribute, else by the class name; the name is looked
    /// up on first use.
    /// </summary>
    public class LazyLogger<T> : ILogger
    {
        private readonly Lazy<string> name = new Lazy<string>(
            () => typeof(T).GetCustomAttribute<LoggerAttribute>()?.Name ?? typeof(T).Name);

        public void Trace(string message) => this.Write("TRACE", message);

        public void Info(string message) => this.Write("INFO", message);

        public void Warn(string message) => this.Write("WARN", message);

        public void Error(string message) => this.Write("ERROR", message);

        private void Write(string level, string message) => Console.Error.WriteLine($"{level} {this.name.Value}: {message}");
    }
}
