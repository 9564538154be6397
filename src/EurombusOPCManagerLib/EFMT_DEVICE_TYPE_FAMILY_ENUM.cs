/*
 * Lists the device families as an enum; the first member, UNKNOWN, has value zero and is therefore
 * the default.
 */
#pragma warning disable CS1591

namespace EurombusOPCManagerLib
{
    public enum EFMT_DEVICE_TYPE_FAMILY_ENUM
    {
        EFMT_DEVICE_TYPE_UNKNOWN,
        EFMT_DEVICE_TYPE_EPACK_V5,
        EFMT_DEVICE_TYPE_EPACK_V6,
        EFMT_DEVICE_TYPE_EPACKLITE_V5,
        EFMT_DEVICE_TYPE_EPACKLITE_V6,
        EFMT_DEVICE_TYPE_EPC2000,
        EFMT_DEVICE_TYPE_MINI8,
        EFMT_DEVICE_TYPE_3500
    }
}

#pragma warning restore CS1591
