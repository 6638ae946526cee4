/// <summary>
/// An empty static class, plus two enums that name building kinds and production kinds.
/// </summary>
public static class RTSResources
{
}

public enum BuildingType
{
    Production,
    Infantry,
    Vehicle,
    Air,
    Naval
}

public enum ProductionType
{
    AlliesProduction,
    AlliesInfantry
}
