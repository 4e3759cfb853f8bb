/*
 * Declares the item handle, name and tag that tagged objects expose.
 */
using System;

namespace VeldaRio
{
    public interface ITaggedObject
    {
        IntPtr ItemHandle { get; set; }
        String Name { get; set; }
        Object Tag { get; set; }
    }
}
