/*
 * Builds the fixture that the job tests drive, joined in the host's order: a ReactContext that
 * records every JavaScript event, the package with its single module, and a synchronization
 * context that runs posted work inline. The constructor installs that context before anything
 * else, so callbacks the module posts finish before a call returns and tests can assert straight
 * after. Init and Connect parse JSON settings and return the harness so calls can be chained. Take
 * reads and clears the recorded events between steps. Promise counts how often it is settled and
 * keeps the last value or code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BlueJeans.MediaClient.Core;
using Newtonsoft.Json.Linq;
using ReactNative.Bridge;
using WelvoNor.DTOs;
using WelvoNor.Modules;
using Xunit;

// The module keeps a static instance, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvoNor.Tests
{
    /// <summary>
    /// Joins the package, the context and the module as the host does, and records the
    /// JavaScript events and the errors of async methods.
    /// </summary>
    internal sealed class Harness
    {
        public Harness(MediaLibraryConfiguration configuration)
        {
            // Errors is filled by its property initializer before this body runs, so the list
            // handed over is the one tests read, never null.
            SynchronizationContext.SetSynchronizationContext(new ErrorRecordingSynchronizationContext(this.Errors));
            // Events are kept as name and data pairs in arrival order, which the tests compare as
            // whole sequences.
            this.Context = new ReactContext { JavaScriptEventReceiver = (name, data) => this.Events.Add(new KeyValuePair<string, object>(name, data)) };
            this.Package = new WelvoNorPackage(configuration);
            var modules = this.Package.CreateNativeModules(this.Context);
            this.Context.RegisterNativeModules(modules);
            // Single throws unless the package creates exactly one module, and the cast fails if
            // that module is another type.
            this.Module = (WelvoNorModule)modules.Single();
            // Initialize runs only after the modules are registered with the context, matching the
            // host's order.
            this.Module.Initialize();
        }

        /// <summary>
        /// Without a configuration from the test, logs go to one shared folder under the temp path.
        /// </summary>
        public Harness()
            : this(new MediaLibraryConfiguration { LoggingOutputDirectory = Path.Combine(Path.GetTempPath(), "WelvoNor.Tests") })
        {
        }

        public ReactContext Context { get; }

        public WelvoNorPackage Package { get; }

        public WelvoNorModule Module { get; }

        public List<KeyValuePair<string, object>> Events { get; } = new List<KeyValuePair<string, object>>();

        public List<Exception> Errors { get; } = new List<Exception>();

        public StandInMediaClient Client => (StandInMediaClient)this.Module.MediaController;

        public IEnumerable<string> Names => this.Events.Select(e => e.Key);

        /// <summary>
        /// Last picks the latest event of that name, so repeated events return the final one; it
        /// throws if no event has that name.
        /// </summary>
        public object Data(string name) => this.Events.Last(e => e.Key == name).Value;

        /// <summary>
        /// Assumes the event data is a JSON string; other data types fail the cast.
        /// </summary>
        public JObject Json(string name) => JObject.Parse((string)this.Data(name));

        /// <summary>
        /// The events received since the last call, which are then forgotten.
        /// </summary>
        public string[] Take()
        {
            // ToArray copies the names first, because Names reads Events lazily and would be empty
            // after Clear.
            var names = this.Names.ToArray();
            this.Events.Clear();
            return names;
        }

        public Harness Init(string settings = "{}")
        {
            this.Module.Init(JObject.Parse(settings));
            return this;
        }

        public Harness Connect(string settings = "{\"meetingNumericId\":\"123456789\"}")
        {
            this.Module.Connect(JObject.Parse(settings));
            return this;
        }

        private sealed class ErrorRecordingSynchronizationContext : SynchronizationContext
        {
            private readonly List<Exception> errors;

            public ErrorRecordingSynchronizationContext(List<Exception> errors)
            {
                this.errors = errors;
            }

            /// <summary>
            /// Runs the callback at once on the caller's thread instead of queueing it, and records
            /// any exception rather than letting it propagate, so tests can assert that Errors
            /// stays empty.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    this.errors.Add(ex);
                }
            }
        }
    }

    internal sealed class Promise : IPromise
    {
        public object Resolved { get; private set; }

        public string Code { get; private set; }

        /// <summary>
        /// Incremented by every Resolve and Reject, so a count above one shows the promise was
        /// settled more than once.
        /// </summary>
        public int Settled { get; private set; }

        public void Resolve(object value)
        {
            this.Resolved = value;
            this.Settled++;
        }

        public void Reject(string code, string message, Exception e)
        {
            // Only the code is kept; the message and exception are dropped, and a prior Resolved
            // value is left as it was.
            this.Code = code;
            this.Settled++;
        }

        public void Reject(string code, string message) => this.Reject(code, message, null);

        public void Reject(string message, Exception e) => this.Reject(null, message, e);
    }
}
