/*
 * Declares the enumerations for event and provider settings and for the value type of each event
 * field; the template table tags every field it declares with an EtxFieldType.
 */
using System;
namespace UnityEtx
{
    public enum EtxEventEnabledState
    {
        Undefined,
        Off,
        ProviderDefault,
        On,
        /// <summary>
        /// MaxValue follows the real members, so its value equals their count, 4 here.
        /// </summary>
        MaxValue
    }
    public enum EtxEventLatency
    {
        Undefined,
        Normal,
        RealTime,
        ProviderDefault,
        MaxValue
    }
    public enum EtxEventPriority
    {
        Undefined,
        Normal,
        Critical,
        ProviderDefault,
        MaxValue
    }
    public enum EtxFieldType
    {
        /// <summary>
        /// There is no Undefined member, so UnicodeString is 0 and a default EtxFieldType reads as
        /// UnicodeString; IPv6 is 19 and MaxValue is 20.
        /// </summary>
        UnicodeString,
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Float,
        Double,
        Boolean,
        Binary,
        GUID,
        Pointer,
        FILETIME,
        SYSTEMTIME,
        CountedUnicodeString,
        IPv4,
        IPv6,
        MaxValue
    }

    public enum EtxPopulationSample
    {
        /// <summary>
        /// Values count up from -2, so UseSystemPopulationSample is -1 and Undefined is 0; this
        /// enum has no MaxValue member.
        /// </summary>
        UseProviderPopulationSample = -2,
        UseSystemPopulationSample,
        Undefined
    }
    public enum EtxProviderEnabledState
    {
        Undefined,
        ForceOff,
        OffByDefault,
        OnByDefault,
        ForceOn,
        MaxValue
    }
    public enum EtxProviderLatency
    {
        EtxProviderLatency_Undefined,
        EtxProviderLatency_Normal,
        EtxProviderLatency_RealTime,
        EtxProviderLatency_MaxValue
    }
    public enum EtxProviderPriority
    {
        Undefined,
        Normal,
        Critical,
        MaxValue
    }
}
