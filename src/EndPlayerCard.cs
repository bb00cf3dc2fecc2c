/// <summary>
/// Player card on the end screen; shows what a location card shows.
/// </summary>
public class EndPlayerCard : LocationPlayerCard
{
}
