/// <summary>
/// Start has value 0, so an unset field of this enum reads Start.
/// </summary>
public enum ResourceLoadMode
{
    Start,
    OnDemand
}
