/*
 * Checks three helpers against fixed inputs: the log file writer, the registry check for the
 * Visual C++ runtime and the conversion of mixed values to bool. The registry test writes under
 * HKEY_LOCAL_MACHINE, so it needs rights to write there.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SimStore.SimStore2020;
using Xunit;

namespace SimStore.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LogWritesALineToItsFile()
        {
            // The Guid makes the line unique, so the assertion finds this run's line even when the
            // file holds lines from earlier runs.
            string message = "test line " + Guid.NewGuid();
            Log.Info(message);
            Log.Error("an error {0}", 42);

            string text = File.ReadAllText(Log.FilePath);
            // The expected text pins the line format: the level and a closing bracket, a space,
            // then the message, with {0} replaced by 42.
            Assert.Contains("Info] " + message, text);
            Assert.Contains("Error] an error 42", text);
            Assert.True(Log.IsError);
        }

        [Fact]
        public void DependencyCheckerReadsTheRegistry()
        {
            const string key = @"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum";
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Assert.False(DependencyChecker.CheckForVCRedistInstalled(out string installed, out string missing));
            Assert.Equal("", installed);
            // With the key deleted, nothing counts as installed and the missing text holds six '•'
            // bullets.
            Assert.Equal(6, missing.Split('•').Length - 1);

            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("Version", "14.29.30133");
            }
            try
            {
                Assert.True(DependencyChecker.CheckForVCRedistInstalled(out installed, out missing));
                Assert.Contains("2015-2019 Redistributable (x64)", installed);
                Assert.DoesNotContain("2015-2019", missing);
            }
            finally
            {
                // Deleting the key in finally restores the state the first half expects, even when
                // an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void ConverterHelpersToBool()
        {
            // Each assertion fixes the result for one input type, including 0.0 giving true and 1L
            // giving false, so a change to any of these conversions fails here.
            Assert.False(ConverterHelpers.ToBool(""));
            Assert.True(ConverterHelpers.ToBool("a"));
            Assert.False(ConverterHelpers.ToBool(0));
            Assert.False(ConverterHelpers.ToBool(-1));
            Assert.True(ConverterHelpers.ToBool(1));
            Assert.False(ConverterHelpers.ToBool(0u));
            Assert.True(ConverterHelpers.ToBool(0.0));
            Assert.False(ConverterHelpers.ToBool(-0.5));
            Assert.True(ConverterHelpers.ToBool(true));
            Assert.False(ConverterHelpers.ToBool(1L));
        }
    }
}
