namespace Obtanix.Settings 
{ 
    /// <summary>
    /// Fields of a logic manager entry, two delays then operators and input selectors.
    /// </summary>
    public enum LogicFieldEnumerator : uint
    { 
        DelayOn,
        DelayOff,
        UnaryOperator1,
        BinaryOperator1,
        UnaryOperator2,
        BinaryOperator2,
        UnaryOperator3,
        InputSelector1,
        InputSelector2,
        InputSelector3,
    };
}
