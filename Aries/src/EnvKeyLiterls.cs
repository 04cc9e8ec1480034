/// <summary>
/// Holds the name of the ARIES_RECYCLED environment variable as a constant.
/// </summary>
public class EnvKeyLiterls
{
    public const string ARIES_RECYCLED = "ARIES_RECYCLED";
}
