using System.Text;

namespace JALLELIX.Connectors.Format_7_0.Helpers
{
    /// <summary>
    /// Shared Format 7.0 mapping rules.
    /// </summary>
    public static class Format70MappingRules
    {
        /// <summary>
        /// Retail customers are "PRV", customers with a TIN are "B2B", others get no type.
        /// </summary>
        public static string DetermineCustomerType(string tin, bool isRetailCustomer)
        {
            if (isRetailCustomer)
            {
                return "PRV";
            }

            if (!string.IsNullOrEmpty(NormalizeTin(tin)))
            {
                return "B2B";
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps only the digits of the TIN.
        /// </summary>
        public static string NormalizeTin(string tin)
        {
            if (string.IsNullOrWhiteSpace(tin))
            {
                return string.Empty;
            }

            var normalized = new StringBuilder(tin.Length);
            foreach (var character in tin)
            {
                if (char.IsDigit(character))
                {
                    normalized.Append(character);
                }
            }

            return normalized.ToString();
        }

        /// <summary>
        /// Trimmed upper-case country code, "PL" when missing.
        /// </summary>
        public static string NormalizeCountryId(string countryId)
        {
            if (string.IsNullOrWhiteSpace(countryId))
            {
                return "PL";
            }

            return countryId.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Prefer the explicit code before falling back to the second value.
        /// </summary>
        public static string ResolveSaleTypeId(string explicitCode, string fallbackCode)
        {
            var normalizedExplicit = NormalizeSaleTypeId(explicitCode);
            if (!string.IsNullOrEmpty(normalizedExplicit))
            {
                return normalizedExplicit;
            }

            return NormalizeSaleTypeId(fallbackCode);
        }

        private static string NormalizeSaleTypeId(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var normalized = value.Trim().ToUpperInvariant();
            switch (normalized)
            {
                case "EC":
                case "VS":
                case "CC":
                case "DE":
                case "TS":
                case "ST":
                case "CLC":
                    return normalized;
                default:
                    return string.Empty;
            }
        }
    }
}
