/*
 * Exercises the host pieces built on the store client: the options view model, texts for store
 * results, the dispatcher wrapper, the progress view model and the mapping of scenario start
 * errors to resource texts. xUnit builds a new instance for each test, so the constructor runs
 * TestEnv.Init before every test.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Threading;
using Simbox.Client;
using Xunit;

namespace SimStore.Tests
{
    public class HostTests
    {
        public HostTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void OptionsShowTheDeviceKeyAndLastSync()
        {
            // InitDeviceId stores a SHA-1 of the machine name, user, lowest network address and
            // product as hex in dash-separated groups: 20 bytes give 10 groups of four characters
            // and 9 dashes. That key is what the options must show.
            SimboxManager.InitDeviceId("SimSW", 13.2);
            var options = new OptionsViewModel();

            Assert.True(options.HasDeviceKey);
            Assert.Equal(SimboxManager.DeviceId(), options.DeviceKeyForDisplay);
            Assert.Equal(SimboxManager.GetLastSynced(), options.LastSynchronization);
        }

        [Fact]
        public void EveryStoreResultHasAMessage()
        {
            // These four are the errors SimboxManager returns. Passing the name as the message
            // makes a failing run show which result lacks a text.
            foreach (Result result in new[] { Result.FileNotFound, Result.CorruptedData, Result.NoLicense, Result.Aborted })
            {
                Assert.False(string.IsNullOrEmpty(Config.GetMessage(result)), result.ToString());
            }
        }

        [Fact]
        public void BeginInvokeQueuesWhileTheUiThreadIsBusy()
        {
            // This thread's dispatcher runs nothing until it is free, as a waiting UI thread.
            var context = new ContextDispatcher(Dispatcher.CurrentDispatcher);
            bool ran = false;

            // Wait returning true within five seconds shows that BeginInvoke came back on the
            // worker thread without waiting for the action, which stays queued on this thread's
            // dispatcher.
            Assert.True(Task.Run(() => context.BeginInvoke(() => ran = true)).Wait(5000));
            Assert.False(ran);
        }

        [Fact]
        public void ResynchronizingStartsWithAnEmptyBarAndNoErrors()
        {
            var progress = new ProgressViewModel();
            progress.Percentage = 100;
            progress.HasErrors = true;

            progress.Resynchronize.Execute(null);
            // SyncAbort sets the abort flag only when a sync has started and not finished. It
            // stops any sync still running in SimboxManager and does nothing otherwise.
            SimboxManager.SyncAbort();

            Assert.True(progress.Percentage < 100);
            Assert.False(progress.HasErrors);
        }

        [Fact]
        public void ScenarioStartErrorsMapToTheirTexts()
        {
            // The host's constructor registers WPF windows, which cannot load here.
            var host = (SimStoreManager)FormatterServices.GetUninitializedObject(typeof(SimStoreManager));

            // With the constructor skipped, every field holds its default, so these methods must
            // work without constructor-set state. LICENSE_TAMPERED maps to the corrupted-file
            // text.
            Assert.Equal("", host.GetScenarioStartErrorMessage(Result.SUCCESS));
            Assert.Equal(Properties.Resources.SimStoreError_LicenseFileCorrupted, host.GetScenarioStartErrorMessage(Result.LICENSE_TAMPERED));
            Assert.Equal(Properties.Resources.SimStoreError_ClockWrong, host.GetScenarioStartErrorMessage(Result.BAD_SYSTEM_CLOCK));
            Assert.Equal(Properties.Resources.SimStoreError_ScenarioExpired, host.GetScenarioStartErrorMessage(Result.LICENSE_EXPIRED));
            Assert.Equal(Properties.Resources.SimStoreError_LicenseCouldNotBeFound, host.GetScenarioStartErrorMessage(Result.NoLicense));
            Assert.True(host.HasSupportMaterial("guid"));
            Assert.False(host.HasSupportMaterial(""));
        }
    }
}
