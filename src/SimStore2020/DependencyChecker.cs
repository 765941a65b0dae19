/*
 * Looks in the registry for Visual C++ runtime redistributables and builds bullet lists of the
 * packages found and missing. IsInstalled probes the key for one package version, and
 * GetPackageString gives its display name. CheckForVCRedistInstalled runs both over each
 * RedistributablePackageVersion value and returns true if any of the six named packages is
 * present. Any exception during a probe counts as not installed.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;

namespace SimStore.SimStore2020
{
	public class DependencyChecker
	{
		public static bool IsInstalled(RedistributablePackageVersion redistributableVersion)
		{
			try
			{

				// Each case returns true only when its Version string starts with "14", for
				// example "14.29.30133". A missing key returns false, and a key with another
				// version breaks out to the final return false.
				switch (redistributableVersion)
				{
					case RedistributablePackageVersion.VC2015to2019x86:
						// Both 2015-2019 cases read the RuntimeMinimum key, each in the registry view
						// of its architecture.
						RegistryKey installed2015updated = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", false);
						if (installed2015updated == null)
						{
							return false;
						}
						// A key that has no Version value gives null here, and StartsWith then
						// throws, which the outer catch turns into false.
						if (((string)installed2015updated.GetValue("Version")).StartsWith("14")) {
							return true;
						}
						break;
					case RedistributablePackageVersion.VC2015to2019x64:
						RegistryKey installed2015x64updated = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", false);
						if (installed2015x64updated == null)
						{
							return false;
						}
						if (((string)installed2015x64updated.GetValue("Version")).StartsWith("14"))
						{
							return true;
						}
						break;
					case RedistributablePackageVersion.VC2017x86:
						// The two dependency keys are tried in order. A key that exists but has no
						// Version value returns false at once, without trying the next key, while
						// a Version that does not start with "14" moves on to the next key.
						List<string> listx86 = new List<string>();
						listx86.Add(@"Installer\Dependencies\,,x86,14.0,bundle");
						listx86.Add(@"Installer\Dependencies\VC,redist.x86,x86,14.16,bundle");

						foreach (var key in listx86)
						{
							RegistryKey installed2017x86 = Registry.ClassesRoot.OpenSubKey(key, false);
							if (installed2017x86 != null)
							{
								object installValue = installed2017x86.GetValue("Version");
								if (installValue == null)
								{
									return false;
								}
							// A Version stored as something other than a string makes this cast
							// throw, which is reported as not installed.
							if (((string)installValue).StartsWith("14"))
								{
									return true;
								}
							}
						}
						break;
					case RedistributablePackageVersion.VC2017x64:
						List<string> listx64 = new List<string>();
						listx64.Add(@"Installer\Dependencies\,,amd64,14.0,bundle");
						listx64.Add(@"Installer\Dependencies\VC,redist.x64,amd64,14.16,bundle");

						foreach (var key in listx64)
						{
							RegistryKey installed2017x64 = Registry.ClassesRoot.OpenSubKey(key, false);
							if (installed2017x64 != null)
							{
								object installValue = installed2017x64.GetValue("Version");
								if (installValue == null)
								{
									return false;
								}
								if (((string)installValue).StartsWith("14"))
								{
									return true;
								}
							}
						}						
						break;
					case RedistributablePackageVersion.VC2015x86:
						// Registry.LocalMachine uses the registry view of the running process,
						// unlike the 2015-2019 cases, which fix the 32-bit or 64-bit view
						// explicitly.
						RegistryKey installed2015 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Dependencies\{e2803110-78b3-4664-a479-3611a381656a}", false);
						if (installed2015 == null)
						{
							return false;
						}
						if (((string)installed2015.GetValue("Version")).StartsWith("14"))
						{
							return true;
						}
						break;
					case RedistributablePackageVersion.VC2015x64:
						RegistryKey installed2015x64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Dependencies\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", false);
						if (installed2015x64 == null)
						{
							return false;
						}
						if (((string)installed2015x64.GetValue("Version")).StartsWith("14"))
						{
							return true;
						}
						break;
				}
				// Reached after any break, or for an enum value with no case.
				return false;
				}
			catch (Exception)
			{
				// Security, cast and null-reference errors all end here as false.
				return false;
			}
		}

		public static string GetPackageString(RedistributablePackageVersion redistributablevalue)
		{
			switch (redistributablevalue)
			{
				case RedistributablePackageVersion.VC2015to2019x86:
					return "Microsoft Visual C++ 2015-2019 Redistributable (x86)";
				case RedistributablePackageVersion.VC2015to2019x64:
					return "Microsoft Visual C++ 2015-2019 Redistributable (x64)";
				case RedistributablePackageVersion.VC2017x86:
					return "Microsoft Visual C++ 2017 Redistributable (x86)";
				case RedistributablePackageVersion.VC2017x64:
					return "Microsoft Visual C++ 2017 Redistributable (x64)";
				case RedistributablePackageVersion.VC2015x86:
					return "Microsoft Visual C++ 2015 Redistributable (x86)";
				case RedistributablePackageVersion.VC2015x64:
					return "Microsoft Visual C++ 2015 Redistributable (x64)";
				default:
					// Enum values with no case get this text.
					return "No Packages found!";
			}
		}

		public static bool CheckForVCRedistInstalled(out string installed, out string notInstalled)
		{
			// Kept per version so the decision below can look up individual packages. Each key
			// exists because the loop visits every enum member.
			var result = new Dictionary<RedistributablePackageVersion, bool>();
			installed = string.Empty;
			notInstalled = string.Empty;
			foreach (RedistributablePackageVersion redistributablePackageVersion in Enum.GetValues(typeof(RedistributablePackageVersion)))
			{
				var isthere = IsInstalled(redistributablePackageVersion);
				result.Add(redistributablePackageVersion, isthere);
				if (isthere)
				{
					// Each entry is a bullet, the display name, a space and a newline, for example
					// "• Microsoft Visual C++ 2015 Redistributable (x64) \n".
					installed += String.Format("{0} {1} \n", "•", GetPackageString(redistributablePackageVersion));
				}
				else
				{
					notInstalled += String.Format("{0} {1} \n", "•", GetPackageString(redistributablePackageVersion));
				}
			}
			// One installed package is enough. All three branches return true, so their order does
			// not change the result; only the six named packages decide it.
			if (result[RedistributablePackageVersion.VC2015to2019x64] || result[RedistributablePackageVersion.VC2015to2019x86])
			{
				return true;
			}
			else if (result[RedistributablePackageVersion.VC2015x64] || result[RedistributablePackageVersion.VC2015x86])
			{
				return true;
			}
			else if (result[RedistributablePackageVersion.VC2017x64] || result[RedistributablePackageVersion.VC2017x86])
			{
				return true;
			}

			return false;
		}
	}
}
