/*
 * Unit tests for the MSPA action pipeline, run against in-memory fakes. A settable context
 * supplies modes, config versions and a cancellation token. A recording action writes its name
 * into a shared list so the order of execution can be checked. The path provider exposes only the
 * config folder, and the serializer counts its calls and can be made to throw. The tests check
 * that a composite stops at the first non-success status, and that the configure action writes
 * parameters only when the config version has changed, retrying up to its attempt limit before it
 * reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RemoteControl.MSPA;
using RemoteControl.MSPA.Actions;
using Xunit;

namespace RemoteControl.Tests
{
    public class ActionTests
    {
        /// <summary>
        /// Plain property bag: each test sets only the versions it needs and leaves the modes and
        /// token at their defaults. A default token can never be cancelled.
        /// </summary>
        private sealed class Context : IActionContext
        {
            public ActionMode CurrentMode { get; set; }

            public ActionMode ForcedMode { get; set; }

            public int CurrentConfigVersion { get; set; }

            public int LastAppliedConfigVersion { get; set; }

            public CancellationToken CancellationToken { get; set; }
        }

        /// <summary>
        /// Adds its name to a list that every action in a test shares, so the list shows the order
        /// of execution. It then returns its fixed status without awaiting anything.
        /// </summary>
        private sealed class RecordingAction : IAction
        {
            private readonly ActionStatus _status;
            private readonly List<string> _executed;

            public RecordingAction(string name, ActionStatus status, List<string> executed)
            {
                Name = name;
                _status = status;
                _executed = executed;
            }

            public string Name { get; private set; }

            public Task<ActionStatus> Execute(IActionContext context)
            {
                _executed.Add(Name);
                return Task.FromResult(_status);
            }
        }

        /// <summary>
        /// Only the config folder is available. Every other path throws, so a test fails at once if
        /// the action under test asks for one.
        /// </summary>
        private sealed class Paths : IMSPAPaths
        {
            public string ConfigFolder { get; set; }

            public string GetConfigFolder() { return ConfigFolder; }

            public string GetInstallFolder() { throw new NotSupportedException(); }

            public string GetServiceExecutablePath() { throw new NotSupportedException(); }

            public string GetServiceInstallLockPath() { throw new NotSupportedException(); }

            public string GetServiceUninstallLockPath() { throw new NotSupportedException(); }

            public string GetUninstallerPath() { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Counts every call, failing ones included, so a test can compare the number of attempts
        /// against the action's limit.
        /// </summary>
        private sealed class Serializer : IMSPAAgentParametersSerializer
        {
            public bool Fail { get; set; }

            public int Calls { get; private set; }

            public void SerializeAgentParameters(string filePath)
            {
                Calls++;
                if (Fail)
                {
                    throw new IOException("disk full");
                }
                File.WriteAllText(filePath, "parameters");
            }

            /// <summary>
            /// Throws, so the configure tests pass only if the action calls the single-attempt
            /// method and repeats it itself.
            /// </summary>
            public bool SerializeAgentParametersWithRetry(string filePath, int allowedRetries, int retryDelayMs)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public async Task CompositeActionRunsInOrderUntilFirstFailure()
        {
            var executed = new List<string>();
            var first = new RecordingAction("first", ActionStatus.Success, executed);
            var second = new RecordingAction("second", ActionStatus.Success, executed);
            var failing = new RecordingAction("failing", ActionStatus.InstallFailed, executed);

            // When every step succeeds, the composite returns Success and runs both steps in
            // order.
            Assert.Equal(ActionStatus.Success, await new CompositeAction("install", new IAction[] { first, second }).Execute(new Context()));
            Assert.Equal(new[] { "first", "second" }, executed);

            // The shared list is cleared so the second run is checked on its own. The composite
            // must return the failing step's status and never reach "second".
            executed.Clear();
            Assert.Equal(ActionStatus.InstallFailed, await new CompositeAction("install", new IAction[] { first, failing, second }).Execute(new Context()));
            Assert.Equal(new[] { "first", "failing" }, executed);
        }

        [Fact]
        public async Task ConfigureActionAppliesChangedVersion()
        {
            // A fresh temp folder means the file check cannot pass because of an earlier run.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var context = new Context { CurrentConfigVersion = 5, LastAppliedConfigVersion = 4 };
            var action = new ConfigureAction(new Paths { ConfigFolder = folder }, new Serializer());

            Assert.Equal(ActionStatus.Success, await action.Execute(context));
            Assert.True(File.Exists(Path.Combine(folder, "tmpfs0.bin")));
            // The new version is recorded after a successful write.
            Assert.Equal(5, context.LastAppliedConfigVersion);
        }

        [Fact]
        public async Task ConfigureActionSkipsUnchangedVersion()
        {
            var serializer = new Serializer();
            // With equal versions, the action must report Success without touching the serializer.
            var context = new Context { CurrentConfigVersion = 5, LastAppliedConfigVersion = 5 };
            var action = new ConfigureAction(new Paths(), serializer);

            Assert.Equal(ActionStatus.Success, await action.Execute(context));
            Assert.Equal(0, serializer.Calls);
        }

        [Fact]
        public async Task ConfigureActionFailsAfterAttemptLimit()
        {
            var serializer = new Serializer { Fail = true };
            var context = new Context { CurrentConfigVersion = 5, LastAppliedConfigVersion = 4 };
            var action = new ConfigureAction(new Paths { ConfigFolder = Path.GetTempPath() }, serializer);
            // A zero interval stops the retries from slowing the test.
            action.RetryInterval = TimeSpan.Zero;

            Assert.Equal(ActionStatus.ConfigApplyFailed, await action.Execute(context));
            // There is one serializer call per attempt, and after the failure the last applied
            // version stays at 4.
            Assert.Equal(action.AttemptLimit, serializer.Calls);
            Assert.Equal(4, context.LastAppliedConfigVersion);
        }
    }
}
