/*
 * Public enums describing variable parents, item kinds, access, link properties, operators and
 * value types. Every member carries an explicit value, starting at 0 without gaps, so code that
 * stores or compares these as integers depends on the exact numbers, and new members keep old
 * values only if they are added at the end.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    public enum CaoVariableParentType
    {
        Controller = 0,
        Task = 1,
        Robot = 2,
        Extension = 3,
        File = 4,
    }

    public enum ForceChangeType
    {
        None = 0,
        Read = 1,
        Write = 2,
    }

    public enum ItemType
    {
        Normal = 0,
        Alias = 1,
        Array = 2,
    }

    public enum LinkPropType
    {
        Value = 0,
        ID = 1,
        Activation = 2,
        LinkActivation = 3,
    }

    /// <summary>
    /// Operator has 31 members, from NOP at 0 to RIGHT at 30. GraterThanEqual and GraterThan are
    /// the member names, so code must refer to them with that spelling.
    /// </summary>
    public enum Operator
    {
        NOP = 0,
        Plus = 1,
        Minus = 2,
        Multiple = 3,
        Divide = 4,
        MOD = 5,
        AND = 6,
        OR = 7,
        XOR = 8,
        LeftBitShift = 9,
        RightBitShift = 10,
        Equal = 11,
        NotEqual = 12,
        LessThanEqual = 13,
        LessThan = 14,
        GraterThanEqual = 15,
        GraterThan = 16,
        CAT = 17,
        IDIV = 18,
        IMP = 19,
        POW = 20,
        ABS = 21,
        FIX = 22,
        INT = 23,
        NEG = 24,
        NOT = 25,
        RAD2DEG = 26,
        DEG2RAD = 27,
        LEN = 28,
        LEFT = 29,
        RIGHT = 30,
    }

    public enum ReadWriteAttribute
    {
        ReadWrite = 0,
        ReadOnly = 1,
        WriteOnly = 2,
    }

    /// <summary>
    /// Numbers its 13 members 0 to 12 in this enum's own order, so an integer must be mapped
    /// through this enum and not through another variant-type numbering.
    /// </summary>
    public enum VariantType
    {
        VT_BOOL = 0,
        VT_I1 = 1,
        VT_UI1 = 2,
        VT_I2 = 3,
        VT_UI2 = 4,
        VT_I4 = 5,
        VT_UI4 = 6,
        VT_R4 = 7,
        VT_R8 = 8,
        VT_BSTR = 9,
        VT_DATE = 10,
        VT_CY = 11,
        VT_VARIANT = 12,
    }
}
