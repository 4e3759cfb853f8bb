/*
 * Converts between a 6-byte hardware address written in hex and a 64-bit integer that holds it in
 * the low 48 bits, with the first byte most significant. ConvertFrom accepts text with or without
 * separators, and ConvertTo always writes uppercase pairs joined by dashes.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace UIEditors
{
    /// <summary>
    /// Summary description for MAC_HexConverter.
    /// </summary>
    public class MAC_HexConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string MACAddress = value as string;
                long macValue = 0;
                long byteValue = 0;
                // 17 characters means six pairs with one separator after each of the first five;
                // the separators at positions 2, 5, 8, 11 and 14 are skipped without being
                // checked, so ':' works as well as '-'.
                if (MACAddress.Length == 12+5)
                {
                    // Each pair is shifted left by 8 bits for every pair after it, e.g. a first
                    // pair "0A" contributes 0x0A << 40.
                    byteValue = long.Parse(MACAddress.Substring(0, 2), NumberStyles.HexNumber); macValue = byteValue << (8 * 5);
                    byteValue = long.Parse(MACAddress.Substring(3, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 4);
                    byteValue = long.Parse(MACAddress.Substring(6, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 3);
                    byteValue = long.Parse(MACAddress.Substring(9, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 2);
                    byteValue = long.Parse(MACAddress.Substring(12, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 1);
                    byteValue = long.Parse(MACAddress.Substring(15, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 0);
                }
                else if (MACAddress.Length == 12)
                {
                    byteValue = long.Parse(MACAddress.Substring(0, 2), NumberStyles.HexNumber); macValue = byteValue << (8 * 5);
                    byteValue = long.Parse(MACAddress.Substring(2, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 4);
                    byteValue = long.Parse(MACAddress.Substring(4, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 3);
                    byteValue = long.Parse(MACAddress.Substring(6, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 2);
                    byteValue = long.Parse(MACAddress.Substring(8, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 1);
                    byteValue = long.Parse(MACAddress.Substring(10, 2), NumberStyles.HexNumber); macValue += byteValue << (8 * 0);

                }
                // The result is a boxed long, which is the type ConvertTo formats.
                return macValue;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Only a boxed Int64 is formatted; other values go to the base converter. Bits
                // above 47 are dropped by the shifts and masks.
                if (value is Int64)
                {
                    // Each byte is masked to 0..255 and printed with X2, e.g. 0x0A0B0C0D0E0F gives
                    // "0A-0B-0C-0D-0E-0F".
                    return ((Convert.ToInt64(value) >> (8 * 5)) & 0xFF).ToString("X2") + "-"
                        + ((Convert.ToInt64(value) >> (8 * 4)) & 0xFF).ToString("X2") + "-"
                        + ((Convert.ToInt64(value) >> (8 * 3)) & 0xFF).ToString("X2") + "-"
                        + ((Convert.ToInt64(value) >> (8 * 2)) & 0xFF).ToString("X2") + "-"
                        + ((Convert.ToInt64(value) >> (8 * 1)) & 0xFF).ToString("X2") + "-"
                        + (Convert.ToInt64(value) & 0xFF).ToString("X2");
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
