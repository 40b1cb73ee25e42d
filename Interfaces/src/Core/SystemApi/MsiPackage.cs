/*
 * Carries an MSI package's name, product code, local package path and version, each set once by
 * the constructor and exposed read-only.
 */
namespace Interfaces.Core.SystemApi
{
    using System;

    public class MsiPackage
    {
        public MsiPackage(string name, string productCode, string localPackage, Version version)
        {
            Name = name;
            ProductCode = productCode;
            LocalPackage = localPackage;
            Version = version;
        }

        public string Name { get; }

        public string ProductCode { get; }

        public string UpgradeCode { get; }

        public string LocalPackage { get; }

        public Version Version { get; }

        /// <summary>
        /// Output starts with a newline and puts each of the five fields on its own labeled line,
        /// for example Name: X, then Product code: Y, down to Version.
        /// </summary>
        public override string ToString()
        {
            return string.Format("\nName: {0}\n" +
                "Product code: {1}\n" +
                "Upgrade code: {2}\n" +
                "Local package: {3}\n" +
                "Version: {4}",
                this.Name,
                this.ProductCode,
                this.UpgradeCode,
                this.LocalPackage,
                this.Version);
        }
    }
}
