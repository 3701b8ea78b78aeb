/// <summary>
/// Operation codes of the profile messages. Codes 1, 2, 4, 5 and 6 belong to the ServerAPI and
/// ServerLink messages.
/// </summary>
public enum ServerOperation
{
    SaveProfile = 3,
    FetchProfile = 7
}
