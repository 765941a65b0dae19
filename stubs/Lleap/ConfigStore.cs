// Stand-in for the host suite's configuration library: a plain stand-in that lets SimStore run.
using System;
using System.IO;

namespace Lleap.Common.Configs.SharedConfigurations
{
    /// <summary>Folders shared by the host suite's applications.</summary>
    public interface IBaseFolders
    {
        string LogFolder { get; }
    }
}

namespace Lleap.Common.Configs
{
    using Lleap.Common.Configs.SharedConfigurations;

    /// <summary>Builds configuration objects. Only IBaseFolders is known; logs go under the temp path.</summary>
    public class ConfigStore
    {
        public T Build<T>()
        {
            if (typeof(T) == typeof(IBaseFolders))
                return (T)(object)new BaseFolders();
            throw new NotSupportedException("No configuration of type " + typeof(T).FullName + " in this stand-in.");
        }

        private sealed class BaseFolders : IBaseFolders
        {
            public string LogFolder => Path.Combine(Path.GetTempPath(), "SimStore", "Logs");
        }
    }
}
