/// <summary>
/// Defines two request reject type codes, 0 and 1, and a shared interval of 30.
/// </summary>
public class NumericLiterals
{
    public const int REQUEST_REJECT_TYPE_MESSAGE = 0; 
    public const int REQUEST_REJECT_TYPE_SEND_REDIRECT = 1;
    
    // count == 30 or 30 sec
    public const int INTERVAL30 = 30;
}
