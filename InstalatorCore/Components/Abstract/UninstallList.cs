using InstalatorCore.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace InstalatorCore.Components.Abstract
{
    /// <summary>
    /// The programs that Windows lists as installed: the uninstall entries of the machine, in both
    /// registry views on a 64-bit system, and of the current user.
    /// </summary>
    internal static class UninstallList
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static IEnumerable<(string DisplayName, ProductDetails Details)> Read(RegistryCheck registryCheck)
        {
            var sources = Environment.Is64BitOperatingSystem
                ? new[] { (RegistryHive.LocalMachine, RegistryView.Registry64), (RegistryHive.LocalMachine, RegistryView.Registry32), (RegistryHive.CurrentUser, RegistryView.Default) }
                : new[] { (RegistryHive.LocalMachine, RegistryView.Default), (RegistryHive.CurrentUser, RegistryView.Default) };
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (hive, view) in sources)
            {
                foreach (var key in registryCheck.GetSubKeyNames(hive, view, UninstallKey))
                {
                    var path = UninstallKey + "\\" + key;
                    // A key seen in the other view of the same hive is the same entry.
                    if (!(registryCheck.GetValue(hive, view, path, "DisplayName") is string displayName) || !seen.Add(hive + key))
                    {
                        continue;
                    }

                    var displayVersion = registryCheck.GetValue(hive, view, path, "DisplayVersion") as string;
                    yield return (displayName, new ProductDetails { DisplayVersion = displayVersion, Version = ParseVersion(displayVersion), IsInstalled = true });
                }
            }
        }

        private static Version ParseVersion(string text)
        {
            return Version.TryParse(Regex.Match(text ?? "", @"\d+(\.\d+){1,3}").Value, out var version) ? version : null;
        }
    }
}
