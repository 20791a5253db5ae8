// Stand-in for torneTec.Veos.Common.Libraries.VeosTypes, the VEOS platform's common types, which can't be had here.
namespace torneTec.Veos.Common.Libraries.VeosTypes
{
    /// <summary>
    /// The primitive data types of a target application.
    /// </summary>
    public enum BaseType
    {
        Bool,
        Char,
        UChar,
        Int16,
        UInt16,
        Int,
        UInt,
        Float,
        Double,
    }
}
