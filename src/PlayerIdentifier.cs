/// <summary>
/// The four players; values start at 1, so player index i is identifier i + 1.
/// </summary>
public enum PlayerIdentifier
{
    P1 = 1,
    P2 = 2,
    P3 = 3,
    P4 = 4
}
