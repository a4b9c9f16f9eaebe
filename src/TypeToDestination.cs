/*
 * Flags enum: each member is a distinct bit, so values combine, e.g. Worker | Network is 9.
 */
using System;
namespace SMI2
{
    /// <summary>
    /// назначение вида
    /// </summary>
    [Flags]
    public enum TypeToDestination
    {
        None = 0,
        [MyDescription("String3")]
        Worker = 1,
        [MyDescription("String4")]
        Common = 2,
        PortSetting = 4,
        [MyDescription("String1")]
        Network = 8,
        [MyDescription("String51")]
        Variable = 16,
        Extended = 32,
        [MyDescription("String99")]
        Other = 64
    }
}
