using System;
using System.IO;
using System.Reflection;
using Xunit;

// The engine keeps its sprite banks, texts and presentation spots in statics, and the
// SpriteManager export writes into the working folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Speedball2.Tests
{
    /// <summary>
    /// Starts the engine as Main does (SpriteManager for the version, then Game), on the
    /// placeholder images, and reaches the private members the window's handlers use.
    /// </summary>
    static class Engine
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static Match NewMatch(VersionEnum version)
        {
            new SpriteManager(version);
            return new Game()._match;
        }

        /// <summary>
        /// Runs frames until the launch is over and the clock runs.
        /// </summary>
        public static void RunUntilPlay(Match match)
        {
            for (int i = 0; i < 2000 && match.Bit7_IsClockPaused; i++)
                match.Iterate();
            Assert.False(match.Bit7_IsClockPaused);
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            try
            {
                return type.GetMethod(method, Any).Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetField(field, Any).GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string field, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(field, Any).SetValue(target is Type ? null : target, value);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "match-engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Makes the folder the working folder until the result is disposed.
        /// </summary>
        public static IDisposable InFolder(string folder)
        {
            return new WorkingFolder(folder);
        }

        class WorkingFolder : IDisposable
        {
            private readonly string _previous = Environment.CurrentDirectory;

            public WorkingFolder(string folder)
            {
                Environment.CurrentDirectory = folder;
            }

            public void Dispose()
            {
                Environment.CurrentDirectory = _previous;
            }
        }
    }
}
