/*
 * Loads and saves the public properties of a given configuration type as values under one fixed
 * key in HKEY_LOCAL_MACHINE, with one registry value per property name. Properties are read and
 * set with a null target, so they are expected to be static. Reading copies each stored value onto
 * its property and leaves the defaults where no value exists, then can log the effective settings.
 * Writing opens or creates the key and stores every property.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

public static class ConfigHandler
{
	public static string RegKeyPolicyBase = @"SOFTWARE\Policies\RalreZa\unknown";

	public static void GetConfiguration
	(
		Type configClass,
		bool logConfig = false
	)
	{
		GetValuesFromRegistry(configClass, logConfig);
	}

	private static void GetValuesFromRegistry
	(
		Type configClass,
		bool logConfig = false
	)
	{
		PropertyInfo[] properties = configClass.GetProperties();
		RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(RegKeyPolicyBase);
		if (policyKey != null)
		{
			try
			{
				foreach (PropertyInfo property in properties)
				{
					object value = policyKey.GetValue(property.Name);
					if (value != null)
					{
						// The branch follows the stored value's type: strings are assigned as they
						// are, and anything else is cast to int, so for a bool property a DWORD of
						// 1 gives true and 2 gives false.
						if (value.GetType() == typeof(string))
						{
							property.SetValue(null, value);
						}
						else if (property.PropertyType == typeof(bool))
						{
							property.SetValue(null, (int)value == 1);
						}
						else
						{
							property.SetValue(null, (int)value);
						}
					}
				}
			}
			catch (Exception e)
			{
				// An exception ends the whole loop, so properties handled before it keep their
				// registry values and later ones keep their defaults.
				if (logConfig)
				{
					LogWriter.Info("Cannot read configuration from registry, using default values: " + e.Message);
				}
			}
			policyKey.Close();
		}
		else if (logConfig)
		{
			LogWriter.Info("Cannot read configuration from registry, using default values.");
		}

		// The log runs after reading, so it shows the values now in effect, whether they came from
		// the registry or are defaults.
		if (logConfig)
		{
			foreach (var property in properties)
			{
				LogWriter.Info(string.Format("Configuration: {0} = {1}", property.Name,
					property.GetValue(null)));
			}
		}
	}

	public static void StoreConfiguration
	(
		Type configClass
	)
	{
		SetValuesToRegistry(configClass);
	}

	private static void SetValuesToRegistry
	(
		Type configClass
	)
	{
		PropertyInfo[] properties = configClass.GetProperties();
		try
		{
			RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(RegKeyPolicyBase, RegistryKeyPermissionCheck.ReadWriteSubTree) ?? Registry.LocalMachine.CreateSubKey(RegKeyPolicyBase, RegistryKeyPermissionCheck.ReadWriteSubTree);
			foreach (var property in properties)
			{
				if (property.PropertyType == typeof(string))
				{
					policyKey.SetValue(property.Name, property.GetValue(null), RegistryValueKind.String);
				}
				else if (property.PropertyType == typeof(bool))
				{
					// Bools are written as DWORD 1 or 0, which the reading side turns back into
					// true or false.
					policyKey.SetValue(property.Name, (bool)property.GetValue(null) ? 1 : 0, RegistryValueKind.DWord);
				}
				else
				{
					// Other types are written with DWORD kind, so an int of 30 is stored as DWORD
					// 30.
					policyKey.SetValue(property.Name, property.GetValue(null), RegistryValueKind.DWord);
				}
			}
			policyKey.Close();
		}
		catch (Exception e)
		{
			LogWriter.Error("Cannot write configuration to registry: " + e.Message);
		}
	}
}
