/*
 * Converts between dotted IPv4 text and a 32-bit unsigned number for property editing, with the
 * first octet as the most significant byte.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace UIEditors
{
    /// <summary>
    /// Summary description for IPAddressTypeConverter.
    /// </summary>
    public class IPAddressTypeConverter : TypeConverter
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
                // For the text a.b.c.d the address bytes are {a,b,c,d}. BitConverter reads them in
                // host order and HostToNetworkOrder undoes that order, so on either byte order the
                // result is a*2^24 + b*2^16 + c*2^8 + d. Text that cannot be parsed makes
                // IPAddress.Parse throw.
                IPAddress IP = IPAddress.Parse(value.ToString());
                System.Byte[] bytes = IP.GetAddressBytes();
                return (System.UInt32)(System.Net.IPAddress.HostToNetworkOrder(BitConverter.ToInt32(bytes, 0)));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The number's decimal text is parsed by IPAddress.Parse, which reads a single
                // number as the whole 32-bit address with the most significant byte first, so a
                // value from ConvertFrom returns to its dotted form.
                if((value is System.Int64) || (value is System.UInt32))
                {
                    return IPAddress.Parse(value.ToString()).ToString();
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
