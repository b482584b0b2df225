// Stand-in for the React Native for Windows (WPF) host, which is not rebuilt here: only the
// members WelvoNor calls, plus what a host needs to drive them (lifecycle, JavaScript event
// receiver, registered native modules). WPF types stay out of the class chains (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ReactNative.Bridge;

namespace ReactNative.Bridge
{
    public interface ILifecycleEventListener
    {
        void OnDestroy();
        void OnResume();
        void OnSuspend();
    }

    public interface INativeModule
    {
        string Name { get; }
        void Initialize();
        void OnReactInstanceDispose();
    }

    public interface IPromise
    {
        void Resolve(object value);
        void Reject(string code, string message, Exception e);
        void Reject(string code, string message);
        void Reject(string message, Exception e);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReactMethodAttribute : Attribute
    {
    }

    public interface IReactPackage
    {
        IReadOnlyList<INativeModule> CreateNativeModules(ReactContext reactContext);
        IReadOnlyList<Type> CreateJavaScriptModulesConfig();
        IReadOnlyList<UIManager.IViewManager> CreateViewManagers(ReactContext reactContext);
    }

    /// <summary>
    /// The context the host hands to packages: it keeps lifecycle listeners, the native modules
    /// the host registered and the host's receiver of JavaScript events.
    /// </summary>
    public class ReactContext
    {
        private readonly List<ILifecycleEventListener> lifecycleEventListeners = new List<ILifecycleEventListener>();
        private readonly List<INativeModule> nativeModules = new List<INativeModule>();

        /// <summary>
        /// What the host set to receive each JavaScript event (name, data).
        /// </summary>
        public Action<string, object> JavaScriptEventReceiver { get; set; }

        public void AddLifecycleEventListener(ILifecycleEventListener listener) => this.lifecycleEventListeners.Add(listener);

        public void RemoveLifecycleEventListener(ILifecycleEventListener listener) => this.lifecycleEventListeners.Remove(listener);

        public void RegisterNativeModules(IEnumerable<INativeModule> modules) => this.nativeModules.AddRange(modules);

        public T GetNativeModule<T>() where T : INativeModule => this.nativeModules.OfType<T>().FirstOrDefault();

        public T GetJavaScriptModule<T>() where T : Modules.Core.RCTDeviceEventEmitter, new() => new T { Context = this };

        // A listener may remove itself while being told, so each goes through a copy of the list.
        public void OnResume() => this.lifecycleEventListeners.ToList().ForEach(listener => listener.OnResume());

        public void OnSuspend() => this.lifecycleEventListeners.ToList().ForEach(listener => listener.OnSuspend());

        public void OnDestroy() => this.lifecycleEventListeners.ToList().ForEach(listener => listener.OnDestroy());
    }

    public abstract class ReactContextNativeModuleBase : INativeModule
    {
        protected ReactContextNativeModuleBase(ReactContext reactContext)
        {
            this.Context = reactContext;
        }

        public ReactContext Context { get; }

        public abstract string Name { get; }

        public virtual void Initialize()
        {
        }

        public virtual void OnReactInstanceDispose()
        {
        }
    }
}

namespace ReactNative.Modules.Core
{
    public class RCTDeviceEventEmitter
    {
        internal ReactContext Context { get; set; }

        public void emit(string eventName, object data) => this.Context.JavaScriptEventReceiver?.Invoke(eventName, data);
    }
}

namespace ReactNative.UIManager
{
    public interface IViewManager
    {
        string Name { get; }
    }

    public class ThemedReactContext : ReactContext
    {
    }

    public abstract class SimpleViewManager<TFrameworkElement> : IViewManager
        where TFrameworkElement : DependencyObject
    {
        public abstract string Name { get; }

        public virtual IReadOnlyDictionary<string, object> ExportedViewConstants => new Dictionary<string, object>();

        protected abstract TFrameworkElement CreateViewInstance(ThemedReactContext reactContext);

        public virtual void OnDropViewInstance(ThemedReactContext reactContext, TFrameworkElement view)
        {
        }
    }

    public static class ColorHelpers
    {
        /// <summary>
        /// Reads a colour sent by JavaScript as 0xAARRGGBB.
        /// </summary>
        public static Color Parse(uint value) =>
            Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The host's React tag of a view, kept in an attached property.
        /// </summary>
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.RegisterAttached("ReactTag", typeof(int), typeof(DependencyObjectExtensions));

        public static int GetTag(this DependencyObject view) => (int)view.GetValue(TagProperty);
    }
}

namespace ReactNative.UIManager.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReactPropAttribute : Attribute
    {
        public ReactPropAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public string CustomType { get; set; }
    }
}
