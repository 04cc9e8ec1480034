/// <summary>
/// Holds a default reject message, the literal text "true", and a thread label.
/// </summary>
public class StringLiterals
{
    public const string PLC_REJECT_DEFAULT_MESSAGE = "PLC REJECTED: CUSTOMIZED";
    public const string CONSTANT_TRUE = "true";
    public const string THREAD = "THREAD";
}
