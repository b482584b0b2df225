// The example host: it does the React Native host's part for WelvoNor on a console. JavaScript's
// calls come in on standard input, one a line: `<Method> [<JSON object>]`; the JavaScript events
// and promise results go out on standard output.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactNative.Bridge;
using WelvoNor;
using WelvoNor.DTOs;

namespace WelvoNorHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // An error from a native module's method, also one from inside an async method, is
            // reported and the host goes on.
            SynchronizationContext.SetSynchronizationContext(new ErrorReportingSynchronizationContext());

            var context = new ReactContext { JavaScriptEventReceiver = (name, data) => Console.WriteLine($"event {name} {Text(data)}") };
            var configuration = args.Length > 0 ? JsonConvert.DeserializeObject<MediaLibraryConfiguration>(File.ReadAllText(args[0])) : null;
            var package = new WelvoNorPackage(configuration);
            var modules = package.CreateNativeModules(context);
            package.CreateViewManagers(context);
            context.RegisterNativeModules(modules);
            foreach (var module in modules)
            {
                module.Initialize();
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    Call(modules, line.Trim());
                }
            }

            context.OnDestroy();
            foreach (var module in modules)
            {
                module.OnReactInstanceDispose();
            }
        }

        private static void Call(System.Collections.Generic.IEnumerable<INativeModule> modules, string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            try
            {
                var call = modules
                    .SelectMany(module => module.GetType().GetMethods()
                        .Where(method => method.Name == parts[0] && method.IsDefined(typeof(ReactMethodAttribute)))
                        .Select(method => new { module, method }))
                    .FirstOrDefault() ?? throw new MissingMethodException($"No native method {parts[0]}");
                var argument = parts.Length > 1 ? JObject.Parse(parts[1]) : null;
                var arguments = call.method.GetParameters()
                    .Select(parameter => parameter.ParameterType == typeof(IPromise) ? new ConsolePromise() : (object)argument)
                    .ToArray();
                call.method.Invoke(call.module, arguments);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}");
            }
        }

        private static string Text(object data) => data as string ?? JsonConvert.SerializeObject(data);

        private sealed class ConsolePromise : IPromise
        {
            public void Resolve(object value) => Console.WriteLine($"resolve {Text(value)}");

            public void Reject(string code, string message, Exception e) => Console.WriteLine($"reject {code} {message}");

            public void Reject(string code, string message) => this.Reject(code, message, null);

            public void Reject(string message, Exception e) => this.Reject("EUNSPECIFIED", message, e);
        }

        /// <summary>
        /// An async void method hands its exception to the context it started on; this one reports
        /// it where the thread pool would end the process.
        /// </summary>
        private sealed class ErrorReportingSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"error {ex.Message}");
                }
            }
        }
    }
}
