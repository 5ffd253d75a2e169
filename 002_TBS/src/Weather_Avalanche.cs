namespace TBS
{
    /// <summary>
    /// The weather of snowy levels. Its avalanches (UnitAction_Winter2Avalanche) strike units in its
    /// name, so damage from them is told apart from damage by units.
    /// </summary>
    public class Weather_Avalanche : Weather
    {
    }
}
